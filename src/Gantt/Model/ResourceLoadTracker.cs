/*
 * Computes, for each resource of a Gantt model, a time-ordered list of load segments, where each
 * segment's percentage is the sum of the allocation units of the assigned activities active in it.
 * ResourceLoadTracker builds one ResourceLoadList per resource when it is constructed and keeps
 * them in a lookup keyed by resource. Each list watches its activity collection and every
 * activity's "Times" property, and any change triggers a full rebuild. The rebuild is delayed 200
 * ms and posted to the dispatcher when one is given, and runs at once otherwise. A rebuild turns
 * each assignment into working-time periods, optionally widened to day boundaries. AddLoadInfo
 * then merges each period into the ordered list, splitting overlaps, adding loads together, and
 * joining adjacent segments of equal load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using System.Threading;

using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class ResourceLoadTracker
    {
        private IGanttModel _model;
        private ResourceLoadLists _resourceLoadLists;

        private Dispatcher _dispatcher;
        
        private bool _enableRoundingToDays = true;

        

        /// <summary>
        /// The lists are created here from the model's resources at this moment; the flag is passed
        /// on to every list.
        /// </summary>
        public ResourceLoadTracker(IGanttModel model, Dispatcher dispatcher, bool enableRoundingToDays)
        {
            _enableRoundingToDays = enableRoundingToDays;
            _dispatcher = dispatcher;
            if (model == null)
            {
                // The dispatcher may be null, in which case the lists refresh synchronously.
                throw new ArgumentException("model cannot be null in ResourceLoadTracker constructor.");
            }
            _model = model;
            _resourceLoadLists = new ResourceLoadLists();
            foreach (IGanttResource resource in _model.GanttResources)
            {
                _resourceLoadLists.Add(new ResourceLoadList(resource, _model, _dispatcher,_enableRoundingToDays));
            }
        }

        /// <summary>
        /// Uses the same setup with rounding to days turned on.
        /// </summary>
        public ResourceLoadTracker(IGanttModel model, Dispatcher dispatcher)
            :this(model, dispatcher , true)
        {}

        public ResourceLoadLists ResourceLoadLists
        {
            get { return _resourceLoadLists; }
        }
    }

    public class LoadInfo
    {
        public LoadInfo(DateTime start, DateTime end, double loadPer)
        {
            // The period is built from start and the span end minus start, so a LoadInfo covers
            // [start, end).
            TimePeriod = new TimePeriod(start, (end - start));
            LoadPerc = loadPer;
        }

        public TimePeriod TimePeriod
        {
            get;
            private set;
        }


        public double LoadPerc
        {
            get;
            // The setter is internal so ResourceLoadList can add a second load onto an existing
            // segment in place.
            internal set;
        }

        public override string ToString()
        {
            return string.Format("Start: {0}, End: {1}, Load: {2}", TimePeriod.Start, TimePeriod.End, LoadPerc);
        }
    }


    public class ResourceLoadLists : LookUpList<IGanttResource, ResourceLoadList>
    {
        protected override IGanttResource GetKeyFromValue(ResourceLoadList value)
        {
            // Each list is looked up by the resource it tracks.
            return value.Resource;
        }
    }

    public class ResourceLoadList
    {

        /// <summary>
        /// AddLoadInfo keeps this sorted by start, with segments that do not overlap; it is exposed
        /// as LoadInfos and rebuilt in place on refresh.
        /// </summary>
        private ObservableCollection<LoadInfo> _orderedLoadInfos;
        private IGanttResource _resource;
        private Dispatcher _dispatcher;

        private ObservableCollection<IActivity> _activities;

        private IGanttModel _model;
        /// <summary>
        /// One-shot timer used to delay a refresh; it is replaced on every change.
        /// </summary>
        private Timer refreshTimer;

        public IGanttResource Resource { get { return _resource; } }

        private bool _enableRoundToDays = true;


        public ResourceLoadList(IGanttResource resource, IGanttModel model, Dispatcher dispatcher, bool enableRoundTodays)
        {
            _enableRoundToDays = enableRoundTodays;
            _model = model;
            _resource = resource;
            _orderedLoadInfos = new ObservableCollection<LoadInfo>();
            _dispatcher = dispatcher;
            _activities = model.GetResourceActivityList(resource);
            // Handlers are attached to the activities already present; later arrivals are handled
            // in activities_CollectionChanged.
            _activities.CollectionChanged+=new NotifyCollectionChangedEventHandler(activities_CollectionChanged);
            foreach (IActivity act in _activities)
            {
                act.PropertyChanged +=new PropertyChangedEventHandler(activity_PropertyChanged);
            }

            InitLoadInfo();
        }

        private void activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to "Times" can move a segment, so other properties cause no refresh.
            if (e.PropertyName == "Times")
            {
                DelayedRefresh();
            }
        }

        public ObservableCollection<LoadInfo> LoadInfos { get { return _orderedLoadInfos; } }

        private ObservableCollection<IActivity> AssignedActivities { get { return _activities; } }

        /// <summary>
        /// Activities that are added gain the handler and removed ones lose it before the refresh,
        /// so departed activities no longer trigger rebuilds.
        /// </summary>
        void activities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (IActivity act in e.NewItems)
                {
                    act.PropertyChanged += new PropertyChangedEventHandler(activity_PropertyChanged);
                }
            }

            if (e.OldItems != null)
            {
                foreach (IActivity act in e.OldItems)
                {
                    act.PropertyChanged -= new PropertyChangedEventHandler(activity_PropertyChanged);
                }
            }

            DelayedRefresh();
        }

        private void DelayedRefresh()
        {
            if (_dispatcher != null)
            {
                // Disposing the pending timer restarts the 200 ms wait, so a burst of changes
                // leads to one refresh 200 ms after the last of them.
                if (refreshTimer != null)
                {
                    refreshTimer.Dispose();
                }

                // The timer callback runs on a thread-pool thread once (its period is
                // Timeout.Infinite), so the rebuild is posted to the dispatcher's thread, which
                // owns the collection.
                this.refreshTimer = new Timer((object state) =>
                {
                    _dispatcher.BeginInvoke(() =>
                    {
                        Refresh();
                    });
                }, null, 200, Timeout.Infinite);
            }
            else
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            // Clearing and refilling replaces every segment, so LoadInfos raises a reset followed
            // by one add per stored segment.
            _orderedLoadInfos.Clear();
            InitLoadInfo();
        }

        private void InitLoadInfo()
        {
            List<LoadInfo> loadInfos = new List<LoadInfo>();
            foreach (IActivity activity in AssignedActivities)
            {
                ResourceAssignment assignment = activity.Assignments.GetAssignmentForResource(Resource);
                // "Times" of a task whose assignment was just removed arrives before the task
                // leaves this list; it no longer loads the resource.
                if (assignment == null)
                    continue;
                // The assignment's allocation units are used directly as the load percentage, for
                // example 50 for half-time.
                double loadPerc = assignment.AllocationUnits;
                DateTime startTime = activity.StartTime;

                TimeSpan duration = activity.Effort;
                
                // The effort is shared equally across the assignments and then stretched by
                // 100/units. For 8 h of effort, 2 assignments and 50 units, the result is 8 h / 2
                // = 4 h, then × 100/50 = 8 h. A zero effort is left at zero.
                if(_model.AdjustDurationOnAssignment && duration!=TimeSpan.Zero)
                {
                    double ticks =(1d * duration.Ticks)/ activity.Assignments.Count;
                    ticks *= 100 /assignment.AllocationUnits;
                    duration = TimeSpan.FromTicks((long)ticks);
                }

                // A schedule set on the resource takes precedence over the model-wide one.
                WorkTimeSchedule schedule = Resource.Schedule!=null?Resource.Schedule:  _model.WorkTimeSchedule;

                if (schedule != null)
                {
                    // The effort is laid out from the start time onto working intervals, giving
                    // one segment per interval.
                    ReadOnlyCollection<TimePeriod> periods = schedule.ConvertToNextWorkingTimeIntervals(startTime, duration);
                    foreach (TimePeriod period in periods)
                    {
                        // Without rounding to days, or if the minute before the period is working
                        // time, the start stays put. Otherwise, when the previous working time
                        // falls on an earlier day, the start is widened to midnight so day-level
                        // rendering covers the non-working gap.
                        DateTime pStart = schedule.ConverToPreviousWorkingTime(period.Start - TimeSpan.FromMinutes(1));
                        if (!_enableRoundToDays || pStart == (period.Start - TimeSpan.FromMinutes(1)))
                        {
                            pStart = period.Start;
                        }
                        else if(pStart.Date!=period.Start.Date)
                        {
                            // For example, a period from Tue 08:00 whose previous working minute
                            // falls on Monday starts at Tue 00:00. A previous working time on the
                            // same day is kept as returned, so the segment reaches back across
                            // that gap.
                            pStart = period.Start.Date;
                        }

                        // This mirrors the start. If the period ends at Tue 17:00 and the next
                        // working time falls on Wednesday, the end becomes Wed 00:00. A next
                        // working time later on the same day is kept, so the segment extends
                        // across the gap.
                        DateTime pEnd = schedule.ConvertToNextWorkingTime(period.End + TimeSpan.FromMinutes(1));
                        if (!_enableRoundToDays || pEnd == period.End + TimeSpan.FromMinutes(1))
                        {
                            pEnd = period.End;
                        }
                        else if (pEnd.Date != period.End.Date)
                        {
                            pEnd = period.End.Date + TimeSpan.FromDays(1);
                        }
                        loadInfos.Add(new LoadInfo(pStart, pEnd, loadPerc));
                    }
                }
                else
                {
                    // With no schedule, the load covers plain calendar time from the start for the
                    // computed duration.
                    loadInfos.Add(new LoadInfo(startTime, startTime + duration, loadPerc));
                }
            }

            // Segments are merged one by one in activity order, each into the list built so far.
            AddLoadInfos(loadInfos);
        }

        private void AddLoadInfos(List<LoadInfo> loadInfos)
        {
            foreach (LoadInfo li in loadInfos)
            {
                AddLoadInfo(li);
            }
        }

        private void AddLoadInfo(LoadInfo li)
        {
            int iLoadInfoCount = _orderedLoadInfos.Count;
            if (iLoadInfoCount == 0)
            {
                _orderedLoadInfos.Add(li);
                return;
            }
            else
            {
                // The count is read on each pass, as the splits below insert entries.
                for (int i =0;i<=_orderedLoadInfos.Count-1 ; i++)
                {
                    LoadInfo log = _orderedLoadInfos[i];

                    if (li.TimePeriod.End <= log.TimePeriod.Start)
                    {
                        CombineOrInsert(i, li);
                        return;
                    }

                    else if (i==_orderedLoadInfos.Count-1 && log.TimePeriod.End <= li.TimePeriod.Start)
                    {
                        // Inserting at the end lets a segment that touches the last entry with an
                        // equal load merge into it.
                        CombineWithPrevOrInsert(i+1, li);
                        return;
                    }

                    TimePeriod? intersect = log.TimePeriod.Intersect(li.TimePeriod);

                    if (intersect.HasValue)
                    {
                        // This is the case where the current entry lies inside the new segment.
                        if (log.TimePeriod.Equals(intersect))
                        {
                            log.LoadPerc += li.LoadPerc;
                            if (li.TimePeriod.Start < intersect.Value.Start)
                            {
                                int ri =CombineWithPrevOrInsert(i, new LoadInfo(li.TimePeriod.Start, intersect.Value.Start, li.LoadPerc));
                                // A merge with the previous entry leaves the count unchanged; a
                                // plain insert shifts the current entry right by one. This sets i
                                // back to the current entry's new index, so the loop's i++ moves
                                // past it.
                                i = i+1 - ri;
                            }

                            if (intersect.Value.End < li.TimePeriod.End)
                            {
                                // The tail of the new segment, past the current entry, goes on to
                                // be placed against the following entries.
                                li = new LoadInfo(intersect.Value.End, li.TimePeriod.End, li.LoadPerc);
                            }
                            else
                            {
                                return;
                            }
                        }
                        else if (li.TimePeriod.Equals(intersect))
                        {
                            // Here the new segment lies inside the current entry. The entry is
                            // split into a head, the summed middle and an optional tail.
                            if (log.TimePeriod.Start < li.TimePeriod.Start)
                            {
                                _orderedLoadInfos.Insert(i, new LoadInfo(log.TimePeriod.Start, li.TimePeriod.Start, log.LoadPerc));
                                LoadInfo original = log;
                                log = new LoadInfo(intersect.Value.Start, intersect.Value.End, log.LoadPerc + li.LoadPerc);
                                
                                _orderedLoadInfos.RemoveAt(i +1);
                                _orderedLoadInfos.Insert(i+1,log);

                                if (original.TimePeriod.End > li.TimePeriod.End)
                                {
                                    _orderedLoadInfos.Insert(i + 2, new LoadInfo(intersect.Value.End, original.TimePeriod.End, original.LoadPerc));
                                }
                                return;
                            }
                            // Both start together and the current entry runs longer. The summed
                            // part replaces it, and its old tail is placed by the rest of the
                            // loop, which puts it right after.
                            if (log.TimePeriod.End > li.TimePeriod.End)
                            {
                                LoadInfo childLoadInfo = new LoadInfo(intersect.Value.End, log.TimePeriod.End, log.LoadPerc);
                                log = new LoadInfo(intersect.Value.Start, intersect.Value.End, log.LoadPerc + li.LoadPerc);
                                _orderedLoadInfos.RemoveAt(i);
                                _orderedLoadInfos.Insert(i, log);
                                li = childLoadInfo;
                            }
                            else
                            {
                                log.LoadPerc += li.LoadPerc;
                                return;
                            }
                        }
                        else
                        {
                            // The overlap is partial and the new segment starts first, so it must
                            // end inside the current entry. That gives a head of the new segment,
                            // the summed overlap, and the current entry's tail.
                            if (li.TimePeriod.Start < intersect.Value.Start)
                            {
                                int newIndex = CombineWithPrevOrInsert(i, new LoadInfo(li.TimePeriod.Start, intersect.Value.Start, li.LoadPerc));
                                i = i + 1 - newIndex;
                                _orderedLoadInfos.Insert(i, new LoadInfo(intersect.Value.Start, intersect.Value.End, log.LoadPerc + li.LoadPerc));
                                // i now points at the original entry, which is swapped for its own
                                // tail.
                                i++;
                                _orderedLoadInfos.RemoveAt(i);
                                _orderedLoadInfos.Insert(i,new LoadInfo(intersect.Value.End,log.TimePeriod.End,log.LoadPerc));
                                return;
                            }
                            else
                            {
                                // The current entry starts first and the new segment runs past its
                                // end. The current entry's head and the summed overlap are
                                // inserted, then the loop continues with the new segment's tail.
                                _orderedLoadInfos.RemoveAt(i);
                                int ri = CombineWithPrevOrInsert(i, new LoadInfo(log.TimePeriod.Start, intersect.Value.Start, log.LoadPerc));
                                i = i + 1 - ri;
                                _orderedLoadInfos.Insert(i, new LoadInfo(intersect.Value.Start, intersect.Value.End, log.LoadPerc+li.LoadPerc));
                                li = new LoadInfo(intersect.Value.End, li.TimePeriod.End, li.LoadPerc);
                            }
                        }
                    }
                }
            }

            // This is reached when the loop ends with a remainder still unplaced, which then
            // belongs after every entry.
            _orderedLoadInfos.Add(li);
        }

        private int CombineWithPrevOrInsert(int i, LoadInfo li)
        {
            int iApplied = 0;
            if (i > 0)
            {
                LoadInfo prev = _orderedLoadInfos[i - 1];
                if (prev.TimePeriod.End == li.TimePeriod.Start && prev.LoadPerc == li.LoadPerc)
                {
                    _orderedLoadInfos.RemoveAt(i-1);
                    i--;
                    li = new LoadInfo(prev.TimePeriod.Start, li.TimePeriod.End, li.LoadPerc);
                    iApplied++;
                }
            }
            _orderedLoadInfos.Insert(i, li);
            return iApplied;
        }
        
        /// <summary>
        /// This works like CombineWithPrevOrInsert, and also merges with the entry now at index i
        /// when li ends at its start with the same load. That check only runs while i is below
        /// Count − 1. It returns the number of merges, 0 to 2.
        /// </summary>
        private int CombineOrInsert(int i, LoadInfo li)
        {
            int iApplied = 0;
            if (i > 0)
            {
                LoadInfo prev = _orderedLoadInfos[i - 1];
                if (prev.TimePeriod.End == li.TimePeriod.Start && prev.LoadPerc == li.LoadPerc)
                {
                    _orderedLoadInfos.RemoveAt(i - 1);
                    i--;
                    li = new LoadInfo(prev.TimePeriod.Start, li.TimePeriod.End, li.LoadPerc);
                    iApplied++;
                }
            }

            if (i < _orderedLoadInfos.Count - 1)
            {
                LoadInfo next = _orderedLoadInfos[i];
                if (li.TimePeriod.End == next.TimePeriod.Start && li.LoadPerc == next.LoadPerc)
                {
                    _orderedLoadInfos.RemoveAt(i);
                    li = new LoadInfo(li.TimePeriod.Start, next.TimePeriod.End, li.LoadPerc);
                    iApplied++;
                }
            }


            _orderedLoadInfos.Insert(i, li);
            
            return iApplied;
        }
    }
}
