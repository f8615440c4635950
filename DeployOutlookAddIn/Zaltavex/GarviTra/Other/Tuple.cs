using System;

namespace Zaltavex.GarviTra.Other
{
    /// <summary>
    /// Two-tuple.
    /// </summary>
    /// <typeparam name="T1">Type of first element.</typeparam>
    /// <typeparam name="T2">Type of second element.</typeparam>
    public class Tuple<T1, T2>
    {

        /// <summary>
        /// First element
        /// </summary>
        public T1 Item1 { get; set; }
        /// <summary>
        /// Second element.
        /// </summary>
        public T2 Item2 { get; set; }

        /// <summary>
        /// Create a new tuple.
        /// </summary>
        /// <param name="value1">Value for Item1</param>
        /// <param name="value2">Value for Item2</param>
        public Tuple(T1 value1, T2 value2)
        {
            Item1 = value1;
            Item2 = value2;
        }

    }

    /// <summary>
    /// Three-tuple.
    /// </summary>
    /// <typeparam name="T1">Type of first item.</typeparam>
    /// <typeparam name="T2">Type of second item.</typeparam>
    /// <typeparam name="T3">Type of third item.</typeparam>
    public class Tuple<T1, T2, T3> : Tuple<T1, T2>
    {
        /// <summary>
        /// Each larger tuple derives from the next smaller one, so a three-item tuple can be passed
        /// where a two-item one is expected.
        /// </summary>
        public T3 Item3 { get; set; }

        public Tuple(T1 value1, T2 value2, T3 value3) : base(value1, value2)
        {
            Item3 = value3;
        }
    }

    /// <summary>
    /// four-tupple.
    /// </summary>
    /// <typeparam name="T1">First Type</typeparam>
    /// <typeparam name="T2">Second Type</typeparam>
    /// <typeparam name="T3">Third Type</typeparam>
    /// <typeparam name="T4">Fourth Type</typeparam>
    public class Tuple<T1, T2, T3, T4> : Tuple<T1, T2, T3>
    {
        public T4 Item4 { get; set; }
        public Tuple(T1 value1, T2 value2, T3 value3, T4 value4) : base(value1, value2, value3)
        {
            Item4 = value4;
        }
    }

    /// <summary>
    /// Five-item tuple, extending the four-item one.
    /// </summary>
    public class Tuple<T1, T2, T3, T4, T5> : Tuple<T1, T2, T3, T4>
    {
        public T5 Item5 { get; set; }
        public Tuple(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5) : base(value1, value2, value3, value4)
        {
            Item5 = value5;
        }
    }

    /// <summary>
    /// Six-item tuple, extending the five-item one.
    /// </summary>
    public class Tuple<T1, T2, T3, T4, T5, T6> : Tuple<T1, T2, T3, T4, T5>
    {
        public T6 Item6 { get; set; }
        public Tuple(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6) : base(value1, value2, value3, value4, value5)
        {
            Item6 = value6;
        }
    }
}
