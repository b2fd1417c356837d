using System;
using System.Collections.Generic;
using Logger;
using MainData.Enums;

namespace LORVETRO.Messaging
{
    public static class CommonHelper
    {
        public static FTLogger Logger = LogManager.Instance.GetLogger();

        public static IEnumerable<T> Where<T>(IEnumerable<T> collection, Predicate<T> pred)
        {
            if (collection == null || pred == null)
            {
                return null;
            }
            var lst = new List<T>();

            foreach (var item in collection)
            {
                if (pred(item))
                {
                    lst.Add(item);
                }
            }

            return lst;
        }

        public static IEnumerable<TResult> Select<TSource, TResult>(IEnumerable<TSource> collection, Func<TSource, TResult> selector)
        {
            if (collection == null || selector == null)
            {
                yield break;
            }

            foreach (var item in collection)
            {
                yield return selector(item);
            }
        }

        public static T FirstOrDefault<T>(IEnumerable<T> collection, Predicate<T> pred)
        {
            if (collection == null || pred == null)
            {
                return default(T);
            }

            var enu = collection.GetEnumerator();
            while (enu.MoveNext())
            {
                if (pred(enu.Current))
                {
                    return enu.Current;
                }
            }

            return default(T);

        }

        public static T FirstOrDefault<T>(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                return default(T);
            }
            var enu = collection.GetEnumerator();
            return enu.MoveNext() ? enu.Current : default(T);
        }

        public static bool IsNullOrWhiteSpace(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return true;
            }

            foreach (var ch in s)
            {
                if (!char.IsWhiteSpace(ch))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
