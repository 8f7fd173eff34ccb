/*
 * Batches UI refreshes. Between BeginUpdate and EndUpdate, update requests are recorded in static
 * shared state instead of running at once, and EndUpdate replays them. TryDelayedUpdate is the
 * entry point: it queues while a batch is open and calls PartialUpdate right away otherwise. Each
 * object is queued once, and it keeps a tag for a partial update only if its first request had a
 * tag and every later one passed that same reference; otherwise it gets TotalUpdate. DelayUpdates
 * wraps the Begin/End pair in a using block and ends only a batch it started itself, so nested
 * scopes fold into the outermost one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public class DelayUpdateUtil
    {
        static DelayUpdateUtil()
        {
            IsUpdating = false;
        }

        /// <summary>
        /// True from a successful BeginUpdate until EndUpdate starts replaying.
        /// </summary>
        public static bool IsUpdating { get; private set; }

        /// <summary>
        /// Tag for each queued object; an object with no entry here gets TotalUpdate instead of
        /// PartialUpdate.
        /// </summary>
        private static Dictionary<IUIUpdateable, Object> _dirtyDic = new Dictionary<IUIUpdateable, object>();
        /// <summary>
        /// Queue of objects to refresh, each held once; EndUpdate processes it from the end back to
        /// the start.
        /// </summary>
        private static List<IUIUpdateable> _dirtyList = new List<IUIUpdateable>();

        /// <summary>
        /// Returns false without clearing anything when a batch is already open, so the caller
        /// knows it must not call EndUpdate.
        /// </summary>
        public static bool BeginUpdate()
        {
            if (IsUpdating)
                return false;

            _dirtyDic.Clear();
            _dirtyList.Clear();

            IsUpdating = true;

            return true;
        }

        public static void TryDelayedUpdate(IUIUpdateable ui, Object tag)
        {
            TryDelayedUpdate(ui, tag, null);
        }

        public static void TryDelayedUpdate(IUIUpdateable ui, Object tag, Type insertBeforeType)
        {
            if (IsUpdating)
            {
                DelayUpdate(ui, tag, insertBeforeType);
            }
            else
            {
                ui.PartialUpdate(tag);
            }
        }

        /// <summary>
        /// Only the queue entry is removed; a leftover tag does no harm because EndUpdate only
        /// looks up tags for objects still in the queue.
        /// </summary>
        public static void RemoveUpdates(IUIUpdateable ui)
        {
            _dirtyList.Remove(ui);
        }

        internal static void DelayUpdate(IUIUpdateable ui, Object tag)
        {
            DelayUpdate(ui, tag, null);
        }

        internal static void DelayUpdate(IUIUpdateable ui, Object tag, Type insertBeforeType)
        {
            // A second request for an object already queued keeps its place; it can only drop the
            // object's tag, in the else branch below.
            if (!_dirtyList.Contains(ui))
            {
                if (insertBeforeType != null)
                {
                    bool inserted = false;
                    int i = -1;
                    // Finds the first queued object whose exact runtime type equals
                    // insertBeforeType (subclasses do not match). Because EndUpdate runs in
                    // reverse, inserting X before B in [A, B, C] gives [A, X, B, C], and the
                    // replay order C, B, X, A refreshes X after B.
                    foreach (IUIUpdateable listui in _dirtyList)
                    {
                        ++i;
                        if (listui.GetType() == insertBeforeType)
                        {
                            inserted = true;
                            break;
                        }
                    }
                    if (inserted)
                        _dirtyList.Insert(i, ui);
                    else
                        _dirtyList.Add(ui);
                }
                else
                {
                    _dirtyList.Add(ui);
                }

                // A null tag stores nothing, so the object gets TotalUpdate.
                if (tag != null)
                    _dirtyDic[ui] = tag;
            }
            else if (_dirtyDic.ContainsKey(ui) && _dirtyDic[ui] != tag)
            {
                _dirtyDic.Remove(ui);
            }
        }

        /// <summary>
        /// The batch is closed and its state copied and cleared before any update runs. Updates
        /// requested from inside PartialUpdate or TotalUpdate therefore run immediately, and a new
        /// batch can open without disturbing this replay.
        /// </summary>
        public static void EndUpdate()
        {
            IsUpdating = false;

            IUIUpdateable[] dirtyArray = new IUIUpdateable[_dirtyList.Count];
            _dirtyList.CopyTo(dirtyArray);

            Dictionary<IUIUpdateable, Object> dirtyDic = new Dictionary<IUIUpdateable, object>();

            CopyDictionary(_dirtyDic, dirtyDic);

            _dirtyDic.Clear();
            _dirtyList.Clear();


            // The newest entry is refreshed first.
            for (int i = dirtyArray.Length - 1; i >= 0; --i)
            {
                IUIUpdateable ui = dirtyArray[i];

                if (dirtyDic.ContainsKey(ui))
                {
                    ui.PartialUpdate(dirtyDic[ui]);
                }
                else
                {
                    ui.TotalUpdate();
                }
            }

            dirtyArray = null;

            dirtyDic.Clear();
        }

        private static void CopyDictionary(Dictionary<IUIUpdateable, Object> source, Dictionary<IUIUpdateable, Object> dest)
        {
            foreach (IUIUpdateable ui in source.Keys)
            {
                dest[ui] = source[ui];
            }
        }
    }

    /// <summary>
    /// Opens a batch on construction and closes it on Dispose, for use in a using block.
    /// </summary>
    public class DelayUpdates : IDisposable
    {
        private bool startedBeginUpdate;

        public DelayUpdates()
        {
            // False when an outer batch is already open; Dispose then leaves that batch for its
            // owner to close.
            startedBeginUpdate = DelayUpdateUtil.BeginUpdate();
        }
        
        public void Dispose()
        {
            if (startedBeginUpdate)
                DelayUpdateUtil.EndUpdate();
        }
    }
}
