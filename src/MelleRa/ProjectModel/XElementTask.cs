/*
 * Exposes a task's fields as typed properties stored in child elements of the wrapped XML element,
 * with child names taken from an XElementSubElementNames map, so the same class serves any set of
 * element names. Getters read through the wrapper helpers and fall back to their defaults when a
 * child is missing. Setters write only when the value differs or the child does not exist yet,
 * then raise PropertyChanged and set IsDirty. Dates are written as UTC XML strings and spans
 * through Utils.ToString. Effort and Duration are coupled: Effort reads Duration when it has no
 * value of its own, and writing Effort also writes Duration.
 */
using System;
using System.Xml;
using System.Xml.Linq;

namespace MelleRa.ProjectModel
{
    
    public class XElementTask : XElementWrapper
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public XElementTask(XElement element, XElementSubElementNames names, XNamespace ns, XDocument doc)
            : base(element, ns, doc)
        {
            // A freshly wrapped element counts as unmodified.
            this.SubElemNames = names;
            IsDirty = false;
        }

        /// <summary>
        /// A structure that describes a number of names of the descendant elements. 
        /// This descibes that names of the descendant data elements under the element wrapped.
        /// </summary>
        public XElementSubElementNames SubElemNames { get; private set; }

        /// <summary>
        /// Whether or not the task is modified between the last save and the present time.
        /// </summary>
        public bool IsDirty { get; set; }

        /// <summary>
        ///  a unique ID of the task
        /// </summary>
        public int ID
        {
            get
            {
                return GetIntDescendantValue(SubElemNames.IDField, 0);
            }
            set
            {
                // The missing-child check matters when the value equals the default: on a new
                // element ID reads 0, so setting 0 would otherwise write nothing.
                if (ID != value || XElement.Element(Namespace + SubElemNames.IDField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.IDField, value);
                    OnPropertyChanged("ID");
                    IsDirty = true;
                }
            }
        }


        /// <summary>
        /// The task name
        /// </summary>
        public string TaskName
        {
            get
            {
                return GetDescendantValue(SubElemNames.TaskNameField);
            }

            set
            {
                // A missing name reads as empty, so the null check is what lets setting an empty
                // name create the child; a null value removes the child, since SetElementValue
                // with null deletes it.
                if (TaskName != value || XElement.Element(Namespace + SubElemNames.TaskNameField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.TaskNameField, value);
                    OnPropertyChanged("TaskName");
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// the indent level of the task in the hierechy
        /// </summary>
        public virtual int IndentLevel
        {
            get
            {
                return GetIntDescendantValue(SubElemNames.IndentLevelField, 0);
            }
            set
            {
                if (IndentLevel != value || XElement.Element(Namespace + SubElemNames.IndentLevelField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.IndentLevelField, value);
                    OnPropertyChanged("IndentLevel");
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Stored as the integer value of ProjectTaskType; a missing child reads as 0 and a
        /// fractional one is floored by the int getter.
        /// </summary>
        public virtual ProjectTaskType Type
        {
            get
            {
                return (ProjectTaskType)GetIntDescendantValue(SubElemNames.TypeField, 0);
            }
            set
            {
                if (Type != value || XElement.Element(Namespace + SubElemNames.TypeField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.TypeField, (int)value);
                    OnPropertyChanged("Type");
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Planned start date of the task.
        /// </summary>
        public virtual DateTime StartDate
        {
            get
            {
                // A missing start date reads as the current time rather than a fixed default, so
                // two reads can differ.
                return GetDateDescendantValue(SubElemNames.StartDateField);
            }

            set
            {
                if (StartDate != value || XElement.Element(Namespace + SubElemNames.StartDateField) == null)
                {
                    // In UTC mode a Local value is converted to UTC before formatting.
                    string datetime = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Utc);
                    XElement.SetElementValue(Namespace + SubElemNames.StartDateField, datetime);
                    OnPropertyChanged("StartDate");
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// The task's predecessors.
        /// </summary>
        public virtual string PredecessorIndices
        {
            get
            {
                // When the mapped child has sub-elements, Value joins all of their text, so this
                // returns the child's text content as a whole.
                return GetDescendantValue(SubElemNames.PredecessorIndicesField);
            }

            set
            {
                if (PredecessorIndices != value || XElement.Element(Namespace + SubElemNames.PredecessorIndicesField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.PredecessorIndicesField, value);
                    OnPropertyChanged("PredecessorIndices");
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Planned end date of the task.
        /// </summary>
        public virtual DateTime EndDate
        {
            get
            {
                return GetDateDescendantValue(SubElemNames.EndDateField);
            }
            set
            {
                if (EndDate != value || XElement.Element(Namespace + SubElemNames.EndDateField) == null)
                {
                    string datetime = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Utc);
                    XElement.SetElementValue(Namespace + SubElemNames.EndDateField, datetime);
                    OnPropertyChanged("EndDate");
                    IsDirty = true;

                }
            }
        }

        /// <summary>
        /// Work allocated to the task in a Timespan
        /// </summary>
        public virtual TimeSpan Effort
        {
            get
            {
                // Zero, which a missing child also yields, falls back to Duration; for example,
                // with no effort child and a Duration of eight hours, Effort reads eight hours.
                TimeSpan ret = GetTimeSpanDescendantValue(SubElemNames.EffortField);
                if (ret == TimeSpan.Zero)
                    return Duration;
                return ret;
            }
            set
            {
                // Compares against the stored effort rather than the Effort getter, since the
                // getter may return Duration.
                if (XElement.Element(Namespace + SubElemNames.EffortField) == null || GetTimeSpanDescendantValue(SubElemNames.EffortField) != value)
                {
                    string ts = Utils.ToString(value);
                    XElement.SetElementValue(Namespace + SubElemNames.EffortField, ts);
                    OnPropertyChanged("Effort");
                    IsDirty = true;
                }

                // Duration is written on every Effort set, even when the stored effort did not
                // change; Duration's own setter skips an unchanged value.
                Duration = value;
            }
        }

        /// <summary>
        /// Raw stored effort without the Duration fallback, so callers can tell a zero effort from
        /// one that mirrors Duration.
        /// </summary>
        protected TimeSpan GetEffortInSource()
        {
            return GetTimeSpanDescendantValue(SubElemNames.EffortField);
        }

        /// <summary>
        /// Planned dutation of the the task
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                // A missing child gives TimeSpan.Zero; present text must be in a form the XElement
                // TimeSpan conversion accepts, such as an xs:duration like PT8H0M0S.
                return  GetTimeSpanDescendantValue(SubElemNames.DurationField); 
                
            }
            set
            {
                if (Duration != value || XElement.Element(Namespace + SubElemNames.DurationField) == null)
                {
                    string ts = Utils.ToString(value);
                    XElement.SetElementValue(Namespace + SubElemNames.DurationField, ts);
                    OnPropertyChanged("Duration");
                    IsDirty = true;

                }
            }
        }

        /// <summary>
        /// Preferred start date for a task.
        /// </summary>
        public virtual DateTime PreferredStartTime
        {
            get
            {
                return this.GetDateDescendantValue(SubElemNames.PreferredStartTimeField);
            }

            set
            {
                if (PreferredStartTime != value || XElement.Element(Namespace + SubElemNames.PreferredStartTimeField) == null)
                {
                    string datetime = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Utc);
                    XElement.SetElementValue(Namespace + SubElemNames.PreferredStartTimeField, datetime);
                    OnPropertyChanged("PreferredStartTime");
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Projects the completion of the task in % terms 0 - 100
        /// </summary>
        public double ProgressPercent
        {
            get
            {
                // Stored as given, with no clamping to the 0 to 100 range.
                return this.GetDoubleDescendantValue(SubElemNames.ProgressPercentField, 0d);
            }

            set
            {
                if (ProgressPercent != value || XElement.Element(Namespace + SubElemNames.ProgressPercentField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.ProgressPercentField, value);
                    OnPropertyChanged("ProgressPercent");
                    IsDirty = true;
                }
            }
        }




        public virtual string AssignedResources
        {
            get
            {
                return GetDescendantValue("AssignedResources");
            }
            set
            {
                if (AssignedResources != value || XElement.Element(Namespace + SubElemNames.AssignedResourcesField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.AssignedResourcesField, value);
                    OnPropertyChanged("AssignedResources");
                    IsDirty = true;
                }
            }
        }

        public string Description
        {
            get
            {
                // If the map leaves DescriptionField null, the wrapper getter returns null.
                return this.GetDescendantValue(SubElemNames.DescriptionField);
            }
            set
            {
                if (Description != value || XElement.Element(Namespace + SubElemNames.DescriptionField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.DescriptionField, value);
                    OnPropertyChanged("Description");
                    IsDirty = true;
                }
            }
        }

        public virtual int SortOrder
        {
            get
            {
                // A null SortOrderField or a missing child reads as 0.
                return this.GetIntDescendantValue(SubElemNames.SortOrderField, 0);
            }
            set
            {
                if (SortOrder != value || XElement.Element(Namespace + SubElemNames.SortOrderField) == null)
                {
                    XElement.SetElementValue(Namespace + SubElemNames.SortOrderField, value);
                    OnPropertyChanged("SortOrder");
                    IsDirty = true;
                }
            }
        }
    }
}
