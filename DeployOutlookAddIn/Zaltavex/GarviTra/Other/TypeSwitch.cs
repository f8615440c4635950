/*
 * Runs the action of the first case that matches an object's runtime type, testing the cases in
 * order and stopping at the first hit. A case matches when the type equals its target, derives
 * from it, or implements it as an interface, while a Default case matches anything and so belongs
 * last.
 */
using System;

namespace Zaltavex.GarviTra.Other
{
    /// <summary>
    /// A type switch that can be used with pattern matching statements.
    /// </summary>
    public static class TypeSwitch
    {
        public class CaseInfo
        {
            public bool IsDefault { get; set; }
            public Type Target { get; set; }
            public Action<object> Action { get; set; }
        }

        public static void Do(object source, params CaseInfo[] cases)
        {
            // A null source throws here, before any case runs.
            Type type = source.GetType();
            foreach (var entry in cases)
            {
                // Order decides the winner: Do("x", Case<object>(a), Case<string>(b)) runs a,
                // because string derives from object.
                if (entry.IsDefault || type.IsSubclassOf(entry.Target) || type == entry.Target || (entry.Target.IsInterface && entry.Target.IsAssignableFrom(type)))
                {
                    entry.Action(source);
                    break;
                }
            }
        }

        public static CaseInfo Case<T>(Action action)
        {
            return new CaseInfo()
            {
                Action = x => action(),
                Target = typeof(T)
            };
        }

        public static CaseInfo Case<T>(Action<T> action)
        {
            // The cast to T succeeds because Do invokes the action only after the type test for T
            // has passed.
            return new CaseInfo()
            {
                Action = (x) => action((T)x),
                Target = typeof(T)
            };
        }

        public static CaseInfo Default(Action action)
        {
            return new CaseInfo()
            {
                Action = x => action(),
                IsDefault = true
            };
        }
    }
}
