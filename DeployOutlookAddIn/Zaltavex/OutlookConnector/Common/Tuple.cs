/*
 * Provides mutable generic tuples of two to six elements, each arity deriving from the one below
 * it, so a larger tuple can be passed where a smaller tuple type is expected. Each constructor
 * forwards its leading values to the base constructor and then sets only its own new item.
 */
using System;

namespace Zaltavex.OutlookConnector.Common
{
	/// <summary>
	/// Defines a bounded two-element tuple.
	/// </summary>
	public class Tuple<T1, T2>
	{
		private T1 item1;

        public T1 Item1
		{
			get {return item1;}
			set {item1 = value;}
		}

        private T2 item2;

        public T2 Item2
		{
			get {return item2;}
			set {item2 = value;}
		}

        /// <summary>
        /// Values are stored through the public setters, which callers can also use to replace them
        /// later.
        /// </summary>
        public Tuple(T1 value1, T2 value2)
		{
			Item1 = value1;
			Item2 = value2;
		}
	}

	/// <summary>
	/// Defines a bounded three-element tuple.
	/// </summary>
    public class Tuple<T1, T2, T3> : Tuple<T1, T2>
    {
        private T3 item3;

        public T3 Item3
        {
            get { return item3; }
            set { item3 = value; }
        }

        /// <summary>
        /// The base constructor runs first, so Item1 and Item2 are set before Item3.
        /// </summary>
        public Tuple(T1 value1, T2 value2, T3 value3)
            : base(value1, value2)
        {
            Item3 = value3;
        }
    }

	/// <summary>
	/// Defines a bounded four-element tuple.
	/// </summary>
    public class Tuple<T1, T2, T3, T4> : Tuple<T1, T2, T3>
    {
        private T4 item4;

        public T4 Item4
        {
            get { return item4; }
            set { item4 = value; }
        }

        public Tuple(T1 value1, T2 value2, T3 value3, T4 value4)
            : base(value1, value2, value3)
        {
            Item4 = value4;
        }
    }

	/// <summary>
	/// Defines a bounded five-element tuple.
	/// </summary>
    public class Tuple<T1, T2, T3, T4, T5> : Tuple<T1, T2, T3, T4>
    {
        private T5 item5;

        public T5 Item5
        {
            get { return item5; }
            set { item5 = value; }
        }

        public Tuple(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5)
            : base(value1, value2, value3, value4)
        {
            Item5 = value5;
        }
    }

	/// <summary>
	/// Defines a bounded six-element tuple.
	/// </summary>
    public class Tuple<T1, T2, T3, T4, T5, T6> : Tuple<T1, T2, T3, T4, T5>
    {
        private T6 item6;

        public T6 Item6
        {
            get { return item6; }
            set { item6 = value; }
        }

        /// <summary>
        /// Chaining through all five base constructors sets each item once, in order from Item1 to
        /// Item6.
        /// </summary>
        public Tuple(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6)
            : base(value1, value2, value3, value4, value5)
        {
            Item6 = value6;
        }
	}
}
