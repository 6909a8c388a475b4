using System;
using System.Collections.Generic;
using System.Linq;

namespace Blueprint41.Modeller.Compare
{
    /// <summary>
    /// Splits two lists into pairs and the items found on one side only. A left item is paired
    /// first with the right item whose GUID equals its mapping GUID, then the rest by equal key.
    /// A null list counts as empty.
    /// </summary>
    public abstract class Comparer<TSelf, TLeft, TRight> where TSelf : Comparer<TSelf, TLeft, TRight>, new()
    {
        public List<(TLeft Left, TRight Right)> Both { get; } = new List<(TLeft Left, TRight Right)>();
        public List<TLeft> LeftOnly { get; private set; }
        public List<TRight> RightOnly { get; private set; }

        public static TSelf Compare(IEnumerable<TLeft> lefts, IEnumerable<TRight> rights)
        {
            TSelf comparer = new TSelf();
            comparer.LeftOnly = lefts?.ToList() ?? new List<TLeft>();
            comparer.RightOnly = rights?.ToList() ?? new List<TRight>();

            comparer.Pair(comparer.GetLeftGuid, comparer.GetRightGuid);
            comparer.Pair(comparer.GetLeftKey, comparer.GetRightKey);

            return comparer;
        }

        void Pair(Func<TLeft, IComparable> leftValue, Func<TRight, IComparable> rightValue)
        {
            foreach (TLeft left in LeftOnly.ToList())
            {
                IComparable value = leftValue(left);
                if (value == null)
                    continue;

                int index = RightOnly.FindIndex(right => value.Equals(rightValue(right)));
                if (index < 0)
                    continue;

                Both.Add((left, RightOnly[index]));
                LeftOnly.Remove(left);
                RightOnly.RemoveAt(index);
            }
        }

        protected abstract IComparable GetLeftKey(TLeft item);
        protected abstract IComparable GetRightKey(TRight item);
        protected abstract IComparable GetLeftGuid(TLeft item);
        protected abstract IComparable GetRightGuid(TRight item);
    }
}
