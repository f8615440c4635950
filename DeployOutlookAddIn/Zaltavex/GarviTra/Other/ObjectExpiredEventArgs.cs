using System;

namespace Zaltavex.GarviTra.Other
{
    /// <summary>
    /// Carries the object whose time in an expirable collection has run out.
    /// </summary>
    public class ObjectExpiredEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Set once in the constructor; the private setter keeps handlers from replacing it.
        /// </summary>
        public T ExpiredObject
        {
            get;
            private set;
        }

        public ObjectExpiredEventArgs(T expiredObject)
        {
            ExpiredObject = expiredObject;
        }
    }
}
