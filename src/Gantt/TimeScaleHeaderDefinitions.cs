/*
 * An observable list of time-scale header definitions. It compares lists element by element, looks
 * up a definition by scale type, inserts in comparison order, removes by type and makes deep
 * copies. Both the equality operators and IsContentEqual compare position by position, so the
 * order of the items counts.
 */
using System;
using System.Collections.ObjectModel;

namespace MelleRa.Windows.Controls.Gantt
{
    public class TimeScaleHeaderDefinitions : ObservableCollection<TimeScaleHeaderDefinition>
    {
        public TimeScaleHeaderDefinitions()
            : base()
        {
        }

        public TimeScaleHeaderDefinitions(params TimeScaleHeaderDefinition[] defs)
        {
            foreach (TimeScaleHeaderDefinition def in defs)
            {
                Add(def);
            }
        }

        /// <summary>
        /// Applies the same rule as operator==. Two nulls are equal, and otherwise the counts and
        /// every pair at the same index must match under the definition type's != operator.
        /// </summary>
        public static bool IsContentEqual(TimeScaleHeaderDefinitions left, TimeScaleHeaderDefinitions right)
        {
            if (left == null && right == null)
            {
                return true;
            }

            // The null tests here go through this class's overloaded ==, which casts to object
            // itself, so they do not recurse.
            if (left == null && right != null ||
                left != null && right == null ||
                left.Count != right.Count)
            {
                return false;
            }

            for (int i = 0; i < left.Count; i++)
            {
                if (left[i] != right[i])
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Hides the inherited indexer with a get-only one, so code holding this type cannot assign
        /// items by index.
        /// </summary>
        public new TimeScaleHeaderDefinition this[int index]
        {
            get
            {
                return base[index]; 
            }
        }

        /// <summary>
        /// Returns the first definition whose Type matches, or null when none does. With duplicate
        /// types, later matches cannot be reached.
        /// </summary>
        public TimeScaleHeaderDefinition this[TimeScaleType type]
        {
            get
            {
                foreach (TimeScaleHeaderDefinition def in this)
                {
                    if (def.Type == type)
                    {
                        return def;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Inserts def before the first item that compares less than it, and appends if none does.
        /// A list that is already in descending order under the definition's &lt; operator stays
        /// that way. An equal item stays ahead of the new one.
        /// </summary>
        public void InsertInOrder(TimeScaleHeaderDefinition def)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i] < def)
                {
                    Insert(i, def);
                    return;
                }
            }

            Add(def);
        }

        /// <summary>
        /// Only the first definition of the given type is removed. Nothing happens if none matches.
        /// Custom is rejected because several headers may share that type.
        /// </summary>
        public void RemoveType(TimeScaleType type)
        {
            if (type == TimeScaleType.Custom)
            {
                throw new Exception("RemoveType is not supported for TimeScaleType.Custom type.");
            }

            for (int i = 0; i < this.Count; i++)
            {
                TimeScaleHeaderDefinition def = this[i];

                if (def.Type == type)
                {
                    Remove(def);
                    return;
                }
            }       
        }

        /// <summary>
        /// Each element is copied through its own Clone, so editing the copy's definitions leaves
        /// this list's definitions unchanged.
        /// </summary>
        public TimeScaleHeaderDefinitions Clone()
        {
            TimeScaleHeaderDefinitions defs = new TimeScaleHeaderDefinitions();
            defs.Clear();

            foreach (TimeScaleHeaderDefinition src in this)
            {
                TimeScaleHeaderDefinition def = src.Clone();
                defs.Add(def);
            }

            return defs;
        }

        /// <summary>
        /// Casting to object makes the null checks compare references. Writing left == null here
        /// would call this operator again.
        /// </summary>
        public static bool operator== (TimeScaleHeaderDefinitions left, TimeScaleHeaderDefinitions right)
        {
            object leftObj = left;
            object rightObj = right;

            if (leftObj == null && rightObj == null)
            {
                return true;
            }

            if (leftObj == null || rightObj == null)
            {
                return false;
            }

            if (left.Count != right.Count)
            {
                return false;
            }

            for (int i = 0; i < left.Count; i++)
            {
                if (left[i] != right[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static bool operator!= (TimeScaleHeaderDefinitions left, TimeScaleHeaderDefinitions right)
        {
            return !(left == right);
        }

    }
}
