/*
 * Pairs a unit count with a built-in, non-Custom TimeScaleType. Clone makes a copy, and the == and
 * != operators compare two hints by their type and unit values rather than by reference.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt
{
    public class CustomTimeScaleTypeHint
    {
        public TimeScaleType EquivalentType { get; private set; }
        public int EquivalentUnits { get; private set; }

        /// <summary>
        /// Private so that only Clone can skip the Custom check; Clone copies values from an
        /// instance that already passed that check.
        /// </summary>
        private CustomTimeScaleTypeHint() { }
        public CustomTimeScaleTypeHint(int units, TimeScaleType equivalentType)
        {
            // Only the type is validated: units are stored as given, so zero or negative counts
            // are accepted.
            if (equivalentType == TimeScaleType.Custom)
            {
                throw new Exception("Cannot specify TimeScaleType.Custom in CustomTimeScaleTypeHint constructor.");
            }
            this.EquivalentType = equivalentType;
            this.EquivalentUnits = units;
        }

        public CustomTimeScaleTypeHint Clone()
        {
            return new CustomTimeScaleTypeHint() { 
                EquivalentType = this.EquivalentType, 
                EquivalentUnits = this.EquivalentUnits
            };
        }

        public static bool operator ==(CustomTimeScaleTypeHint left, CustomTimeScaleTypeHint right)
        {
            // Casting to object makes these null checks compare references, so they do not call
            // this operator again and recurse.
            object leftObj = left;
            object rightObj = right;
            if (leftObj == null && rightObj == null) return true;
            if (leftObj == null || rightObj == null) return false;
            if (left.EquivalentType != right.EquivalentType) return false;
            if (left.EquivalentUnits != right.EquivalentUnits) return false;
            return true;
        }
        public static bool operator !=(CustomTimeScaleTypeHint left, CustomTimeScaleTypeHint right)
        {
            return !(left == right);
        }
    }
}
