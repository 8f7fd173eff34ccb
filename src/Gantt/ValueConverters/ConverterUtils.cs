using System;
using System.Collections.Generic;
using System.Globalization;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// Provides common logic for resource value conversions. 
    /// ConverterUtils can be used to migrate from 5.0.11 build's
    /// converters to new unified value converters.
    /// </summary>
    public class ConverterUtils
    {
        #region ResourceText to Resource Assignment Conversion
        /// <summary>
        /// Converts a list of ResourceAssignment instances to a string representation of those assignments.
        /// </summary>
        /// <param name="assignments">The collection of ResourceAssignment instances to operate on.</param>
        /// <param name="idOrName">If true, the returned string will use resource ID to represent assigned resources.
        /// If false, return string will use resource name to identify assigned resources.</param>
        /// <returns></returns>
        internal static string GetResourcesText(IList<ResourceAssignment> assignments, bool idOrName)
        {
            //returns a resource text with comma sep
            //each entry is a resource id/name + [allocUnits] if allocUnits is not 100
            //comma seperated works more smooth with FindResCallback
            string resStr = string.Empty;
            foreach (var res in assignments)
            {
                // Entries read "Name[50%]" or just "Name" when at 100%.
                string resIdOrName = idOrName ? res.Resource.ResourceID : res.Resource.ResourceName;
                resStr += string.Format("{0} {1}", resIdOrName, AllocationUnitText(res)); 
                // Removes the trailing space left when the allocation text is empty.
                resStr = resStr.TrimEnd();
                resStr += ','; 
            }

            // Example: Ann at 100 and Bob at 50 give "Ann,Bob[50%]".
            return resStr.TrimEnd(',');
        }

        /// <summary>
        /// Gets a list of IGanttResource instances assigned from an instance of ResourceAssignmentCollection.
        /// </summary>
        /// <param name="assignments">The ResourceAssignmentCollection instance to extract IGanttResource assignments from.</param>
        /// <returns></returns>
        internal static IList<IGanttResource> GetAssignedResourceInstances(IList<ResourceAssignment> assignments)
        {
            IList<IGanttResource> resources = new List<IGanttResource>();
            foreach (var res in assignments)
            {
                resources.Add(res.Resource);
            }

            return resources;
        }

        /// <summary>
        /// Converts a string representation of resource assignments to a list of ResourceAssignment instances.
        /// </summary>
        /// <param name="resourceText">The string to convert to ResourceAssignment instances.</param>
        /// <param name="ganttResources">The GanttResourcesCollection to use to look for resource instances from.</param>
        /// <param name="assignments">The ResourceAssignmentCollection to operate on.</param>
        internal static void ConvertResourceTextToAssignments(string resourceText, GanttResourcesCollection ganttResources, IList<ResourceAssignment> assignments)
        {
            // Built in a scratch collection first so the target is only touched when content
            // differs.
            var newAssignments = new ResourceAssignmentCollection(null);
            if (!string.IsNullOrEmpty(resourceText))
            {
                string[] resourceIDsWithAllocUnits = resourceText.Split(',');
                foreach (var resIDWithAllocUnit in resourceIDsWithAllocUnits)
                {
                    string resID = resIDWithAllocUnit;
                    double allocUnits = 100;
                    if (resID.IndexOf('[') != -1)
                    {
                        // Everything from the first '[' on is the allocation; a bad value falls
                        // back to 100.
                        allocUnits = ParseAllocUnitsString(resIDWithAllocUnit.Substring(resIDWithAllocUnit.IndexOf('[')));
                        resID = resIDWithAllocUnit.Substring(0, resID.IndexOf('['));
                    }

                    // Names not found are silently dropped; lookup is by ResourceID, while
                    // GetResourcesText with false emits names.
                    var resource = ganttResources[resID.Trim()];
                    if (resource != null)
                    {
                        // Only the first entry per resource is kept; later duplicates and their
                        // allocations are ignored.
                        if (!newAssignments.ContainsResource(resource))
                        {
                            newAssignments.Add(new ResourceAssignment(resource, allocUnits));
                        }
                    }
                }
            }

            // Skipping identical content avoids redundant Assignments change notifications.
            if (!IsContentEqual(newAssignments, assignments))
            {
                // Clear and re-add are grouped inside one DelayUpdates scope.
                using (var delay = new DelayUpdates())
                {
                    assignments.Clear();
                    foreach (var item in newAssignments)
                    {
                        assignments.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Converts an IEnumerable of IGanttResource instances to a list of ResourceAssignment instances.
        /// </summary>
        /// <param name="selectedResources">The IEnumerable of IGanttResource instances to translate into ResourceAssignment instances.</param>
        /// <param name="assignments">The ResourceAssignment instance to operate on.</param>
        internal static void ConvertSelectedResourcesToAssignments(System.Collections.IEnumerable selectedResources, IList<ResourceAssignment> assignments)
        {
            var newAssignments = new ResourceAssignmentCollection(null);
            foreach (IGanttResource res in selectedResources)
            {
                if (!newAssignments.ContainsResource(res))
                {
                    newAssignments.Add(new ResourceAssignment(res));
                }
            }
            if (!IsContentEqual(newAssignments, assignments))
            {
                using (var delay = new DelayUpdates())
                {
                    assignments.Clear();
                    foreach (var item in newAssignments)
                    {
                        assignments.Add(item);
                    }
                }
            }            
        }
        /// <summary>
        /// Order-sensitive: the same assignments in another order count as different.
        /// </summary>
        private static bool IsContentEqual(IList<ResourceAssignment> left, IList<ResourceAssignment> right)
        {
            if (left.Count != right.Count) { return false; }
            for (int i=0; i<left.Count; i++)
            {
                if (left[i].Resource != right[i].Resource ||
                    left[i].AllocationUnits != right[i].AllocationUnits)
                { return false; }
            }

            return true;
        }

        /// <summary>
        /// Converts a an allocation unit string, such as "[50 %]" to a double value. 
        /// If the given string is in valid, this method returns the default value of 100.
        /// </summary>
        /// <param name="allocUnits"></param>
        /// <returns></returns>
        public static double ParseAllocUnitsString(string allocUnits)
        {
            // Brackets, percent signs and spaces are stripped from both ends, so "[50 %]" becomes
            // "50".
            allocUnits = allocUnits.Trim(new char[] { ' ', '[', ']', '%' });
            double retVal = 100;
            // Parsed with GanttBase.EnglishCulture so "12.5" reads the same under any UI culture.
            if (!double.TryParse(allocUnits, System.Globalization.NumberStyles.Number | 
                System.Globalization.NumberStyles.AllowDecimalPoint | 
                System.Globalization.NumberStyles.AllowLeadingSign, GanttBase.EnglishCulture.NumberFormat, out retVal))
            {
                // TryParse sets retVal to 0 on failure, so 100 must be restored.
                retVal = 100;
            }
            return retVal;
        }

        private static string AllocationUnitText(ResourceAssignment assgn)
        {
            // An allocation of 100 is written with no bracket, matching the parser's default.
            if (assgn.AllocationUnits == 100)
            { return string.Empty; }
            // "G" with English number format keeps the decimal point parseable, so 12.5 prints
            // "[12.5%]".
            return string.Format("[{0}%]", assgn.AllocationUnits.ToString("G", GanttBase.EnglishCulture.NumberFormat));
        }

        #endregion
    }
}
