/*
 * Models input commands that bind a list of HID events to a set of layers, a trigger range and
 * axis response settings. Layers are flag values: HidLayerKeyList ORs the flags of its entries
 * into one numeric key and joins their names for display. TriggerRange keeps parallel start and
 * stop lists, so index i of each forms one pair. HidCommand combines these parts and sorts by a
 * Guid rather than by content; CopyTo gives the copy its own layer list, range lists and response
 * parameters but keeps the same Guid. NewIdentifier gives a command its own Guid again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FastWizard
{
    public class HidLayer : IComparable<HidLayer>
    {
        /// <summary>
        /// Each named layer is a separate bit, so a set of layers folds into one value without
        /// loss; UnKnown is zero and adds nothing to a key.
        /// </summary>
        public enum enLayers
        {
            UnKnown = 0,
            I = 1,
            O = 2,
            U = 0x10,
            M = 0x20,
            D = 0x40,
        }

        public string LayerName;
        public enLayers layerID;

        public HidLayer()
        {
        }
        public HidLayer(enLayers type)
        {
            layerID = type;
        }
        /// <summary>
        /// Orders by the numeric flag value, so I (1) sorts before O (2) and U (0x10), whatever the
        /// display names are.
        /// </summary>
        public int CompareTo(HidLayer other)
        {
            return layerID.CompareTo(other.layerID);
        }
        public override string ToString()
        {
            // A non-empty LayerName wins; otherwise the enum name is shown.
            if ((LayerName != null) && (LayerName != ""))
                return LayerName;
            return layerID.ToString();
        }
    }
    public class HidLayerKeyList : List<HidLayer.enLayers>
    {
        public HidLayerKeyList()
            : base()
        {
        }
        /// <summary>
        /// Only the layer IDs are kept, in list order; names on the HidLayer objects are dropped.
        /// </summary>
        public HidLayerKeyList(List<HidLayer> layersList)
            : base()
        {
            foreach (HidLayer layer in layersList)
            {
                Add(layer.layerID);
            }
        }
        public uint Key
        {
            get
            {
                uint layersValue = 0;
                foreach (HidLayer.enLayers l in this)
                {
                    layersValue = layersValue | (uint)l;
                }
                return layersValue;
            }
        }
        /// <summary>
        /// Concatenates the enum names with no separator, so I, O, U becomes "IOU".
        /// </summary>
        public override string ToString()
        {
            string str = "";
            foreach (HidLayer.enLayers layer in this)
            {
                str = str + layer.ToString();
            }
            return str;
        }
    }
    public class TriggerRange : ICloneable, IComparable<TriggerRange>
    {
        /// <summary>
        /// Uses the invariant culture and trims the trailing comma. For example, [0, 50, 100]
        /// becomes "0,50,100", and an empty list becomes "".
        /// </summary>
        public static string ListRangeToString(List<int> range)
        {
            string s = "";
            foreach (int v in range)
            {
                s = s + v.ToString(CultureInfo.InvariantCulture) + ",";
            }
            s = s.TrimEnd(',');
            return s;
        }
        /// <summary>
        /// Entries that do not convert are skipped and not reported. For example, "10,x,20" gives
        /// [10, 20]. An empty string splits into one empty piece that fails to convert, so it gives
        /// an empty list.
        /// </summary>
        public static List<int> StringToListRange(string rangeStr)
        {
            List<int> range = new List<int>();
            string[] values = rangeStr.Split(',');
            foreach (string s in values)
            {
                try
                {
                    int v = Convert.ToInt32(s);
                    range.Add(v);
                }
                catch (Exception )
                {
                }
            }
            return range;
        }

        /// <summary>
        /// Parallel lists: _StartRanges[i] and _StopRanges[i] form pair i. Every method that
        /// changes the count changes both lists together.
        /// </summary>
        protected List<int> _StartRanges = new List<int>();
        protected List<int> _StopRanges = new List<int>();

        /// <summary>
        /// Start and Stop read and write only pair 0. The setter adds pair 0 when the list is
        /// empty, so setting Start and then Stop on a new object builds one complete pair.
        /// </summary>
        public int Start
        {
            get { return _StartRanges[0]; }
            set
            {
                if (_StartRanges.Count == 0)
                    _StartRanges.Add(value);
                else
                    _StartRanges[0] = value;
            }
        }
        public int Stop
        {
            get { return _StopRanges[0]; }
            set
            {
                if (_StopRanges.Count == 0)
                    _StopRanges.Add(value);
                else
                    _StopRanges[0] = value;
            }
        }
        /// <summary>
        /// Returns a copy, so callers cannot change the stored pairs through it. CopyTo relies on
        /// this to give a clone its own lists.
        /// </summary>
        public List<int> StartRanges
        {
            get
            {
                List<int> lst = new List<int>();
                lst.AddRange(_StartRanges);
                return lst;
            }
        }
        public List<int> StopRanges
        {
            get
            {
                List<int> lst = new List<int>();
                lst.AddRange(_StopRanges);
                return lst;
            }
        }
        public int RangeCount
        {
            get
            {
                return _StartRanges.Count;
            }
            
            // Values of zero or less, and the current count, leave the lists unchanged. Shrinking
            // keeps the first v pairs as they are. Growing discards every existing pair and splits
            // 0..100 into v equal slices, truncated to int. For example, v = 4 gives w = 25 and
            // the pairs (0,25), (25,50), (50,75) and (75,100).
            set
            {
                int v = value;
                if (v <= 0)
                    return;
                if (_StartRanges.Count == v)
                    return; // nothing to do here.
                if (_StartRanges.Count > v) // reduce
                {
                    // Remove the range pairs in excess of the target.
                    _StartRanges.RemoveRange(v, _StartRanges.Count - v);
                    _StopRanges.RemoveRange(v, _StopRanges.Count - v);
                }
                else
                {
                    // Increase the range.
                    _StartRanges.Clear();
                    _StopRanges.Clear();

                    // Create equal widths
                    double w = 100.0 / v;

                    // Create the ranges.
                    while (_StartRanges.Count < v)
                    {
                        // Both counts equal the index of the pair being added, so the start is i*w
                        // and the stop is (i+1)*w. Each stop equals the next start.
                        int start = (int)(_StartRanges.Count * w);
                        int stop = (int)((_StopRanges.Count + 1) * w);
                        _StartRanges.Add(start);
                        _StopRanges.Add(stop);
                    }
                }
            }
        }
        
        public bool IsMultipleRange
        {
            get { return _StartRanges.Count > 1; }
        }

        /// <summary>
        /// A new range holds exactly one pair, (0,0).
        /// </summary>
        public TriggerRange()
        {
            Start = 0;
            Stop = 0;
        }
        public TriggerRange(int start, int stop)
        {
            Start = start;
            Stop = stop;
        }
        /// <summary>
        /// Builds the pairs through the RangeCount setter, so 0..100 is split into equal slices.
        /// </summary>
        public TriggerRange(int numRanges)
        {
            RangeCount = numRanges;
        }
        public TriggerRange(List<int> startRange, List<int> stopRange)
        {
            SetRanges( startRange, stopRange);
        }

        /// <summary>
        /// Appends a pair, so IsMultipleRange becomes true once there are two or more pairs.
        /// </summary>
        public void AddRange(int start, int stop)
        {
            _StartRanges.Add(start);
            _StopRanges.Add(stop);
        }
        /// <summary>
        /// Returns false, without changing anything, when the index is at or past the end. The list
        /// is never extended here.
        /// </summary>
        public bool SetRangeValue( int start, int stop, int index )
        {
            if (index >= _StartRanges.Count)
                return false;
            _StartRanges[index] = start;
            _StopRanges[index] = stop;

            return true;
        }
        /// <summary>
        /// Rejects lists of different lengths before clearing, so on false the current pairs are
        /// kept. The caller's lists are copied, not stored.
        /// </summary>
        public bool SetRanges( List<int> startRange, List<int> stopRange )
        {
            if (startRange.Count != stopRange.Count)
                return false;
            _StartRanges.Clear();
            _StopRanges.Clear();
            _StartRanges.AddRange(startRange);
            _StopRanges.AddRange(stopRange);

            return true;
        }
        public bool Overlaps(TriggerRange other)
        {
            // Only the first pair of each range is compared. Ranges with the same start overlap, but
            // ranges that only share an end and a start, like [0..50] and [50..100], do not.
            bool a = (this.Start >= other.Start && this.Start < other.Stop) || (this.Stop < other.Stop && this.Stop > other.Start);
            bool b = (other.Start >= this.Start && other.Start < this.Stop) || (other.Stop < this.Stop && other.Stop > this.Start);
            return (a || b);
        }

        public virtual TriggerRange Clone()
        {
            TriggerRange clone = new TriggerRange();
            CopyTo(ref clone);
            return clone;
        }
        /// <summary>
        /// Replaces both lists on the target with fresh copies, so later edits to either object do
        /// not reach the other.
        /// </summary>
        public virtual void CopyTo(ref TriggerRange clone)
        {
            clone._StartRanges = this.StartRanges;
            clone._StopRanges = this.StopRanges;
        }
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Orders first by the number of pairs, then pair by pair by start and then by stop. For
        /// example, [0..50] sorts before [0..60], and any single pair sorts before any two-pair
        /// range.
        /// </summary>
        public int CompareTo(TriggerRange other)
        {
            if (this.RangeCount != other.RangeCount)
                return this.RangeCount.CompareTo(other.RangeCount);
            for (int r = 0; r < this.RangeCount; r++)
            {
                if (this._StartRanges[r] != other._StartRanges[r])
                    return this._StartRanges[r].CompareTo(other._StartRanges[r]);
                if (this._StopRanges[r] != other._StopRanges[r])
                    return this._StopRanges[r].CompareTo(other._StopRanges[r]);
            }
            return 0;
        }
        /// <summary>
        /// Shows only the first pair, even when IsMultipleRange is true.
        /// </summary>
        public override string ToString()
        {
            return "[" + Start.ToString() + ".." + Stop.ToString() + "]";
        }
    }
    public class HidCommand : ICloneable, IComparable<HidCommand>
    {
        /// <summary>
        /// Positions default to 50 and every other number to 0. Clone copies all twelve fields one
        /// by one.
        /// </summary>
        public class AxisResponseParams : ICloneable
        {
            public int CurveType = 0;
            public int Lower = 0;
            public int Center = 0;
            public int Upper = 0;
            public int Trim = 0;
            public int Curve = 0;
            public int Zoom = 0;
            public int Rotate = 0;
            public int XPos = 50;
            public int YPos = 50;
            public bool AxisIsReverse = false;
            public bool AxisIsRelative = false;

            public AxisResponseParams()
            {
            }

            public AxisResponseParams Clone()
            {
                AxisResponseParams clone = new AxisResponseParams();
                clone.CurveType = this.CurveType;
                clone.XPos = this.XPos;
                clone.YPos = this.YPos;
                clone.Center = this.Center;
                clone.Lower = this.Lower;
                clone.Upper = this.Upper;
                clone.Trim = this.Trim;
                clone.Curve = this.Curve;
                clone.Zoom = this.Zoom;
                clone.Rotate = this.Rotate;
                clone.AxisIsReverse = this.AxisIsReverse;
                clone.AxisIsRelative = this.AxisIsRelative;
                return clone;
            }
            object ICloneable.Clone()
            {
                return Clone();
            }
        }

        public string EventName = "";
        public string Comment = "";
        public string GroupName;
        public bool IsSequence;
        /// <summary>
        /// Delay starts at -1.
        /// </summary>
        public int Delay = -1;
        public TriggerRange triggerRange = new TriggerRange();

        public HidLayerKeyList Layers = new HidLayerKeyList();
        public HidEventList Events = new HidEventList();
        public AxisResponseParams ResponseParams = new AxisResponseParams();
        /// <summary>
        /// Set once per construction and used only for ordering. Clones share it until
        /// NewIdentifier is called.
        /// </summary>
        protected Guid Identifier = Guid.NewGuid();
        
        
        public HidCommand()
        {
        }
        public HidCommand(HidEvent source)
        {
            Events.Add(source);
        }
        /// <summary>
        /// Reads the type of the first event only. The setter updates every event whose typeHid is
        /// not Unknown and leaves the others as they are.
        /// </summary>
        public HidEvent.enEventType EventType
        {
            get
            {
                if (Events.Count == 0)
                    return HidEvent.enEventType.Unknown;
                return Events[0].typeEvent;
            }
            set
            {
                for (int l = 0; l < Events.Count; l++)
                {
                    if (Events[l].typeHid != HidEvent.enHidType.Unknown)
                        Events[l].typeEvent = value;
                }
            }
        }
        /// <summary>
        /// True for a command that has events but no layers assigned.
        /// </summary>
        public bool IsImportedCommand
        {
            get
            {
                return (Layers.Count == 0) && (Events.Count != 0);
            }
        }
        public bool IsAxisMoveCommand
        {
            get
            {
                if (Events.Count == 0)
                    return false;
                return Events[0].typeControl == HidEvent.enControlType.Axis;
            }
        }
        public bool IsAxmap1Command
        {
            get
            {
                if (Events.Count == 0)
                    return false;
                // Detected by the presence of the separator event anywhere in the list.
                // SplitEvents uses separators to divide the events into groups.
                return Events.Contains(HidEvent.NullEventSeparator);
            }
        }
        public bool IsButtonCommand
        {
            get
            {
                if (Events.Count == 0)
                    return false;
                return (Events[0].typeControl == HidEvent.enControlType.Button) ||
                    (Events[0].typeControl == HidEvent.enControlType.Hat);
            }
        }
        public bool IsLEDCommand
        {
            get
            {
                if (Events.Count == 0)
                    return false;
                return (Events[0].typeControl == HidEvent.enControlType.LED);
            }
        }
        public bool IsLEDIntensityCommand
        {
            get
            {
                if (!IsLEDCommand)
                    return false;
                // Tests a flag bit in the first event's typeIndex. This check is only reached when
                // the first event is an LED event.
                return (Events[0].typeIndex & HidEvent.LEDIntensityFlag) != 0;
            }
        }
        /// <summary>
        /// Always returns exactly three lists, empty ones included. Separators are dropped, and
        /// each one moves collection to the next group. Events after the second separator all go
        /// into the third group. For example, A, sep, B, sep, C, sep, D gives [A], [B], [C, D].
        /// </summary>
        public List<HidEventList> SplitEvents
        {
            get
            {
                List<HidEventList> list = new List<HidEventList>();

                HidEventList newGroup1 = new HidEventList();
                HidEventList newGroup2 = new HidEventList();
                HidEventList newGroup3 = new HidEventList();
                int currentGroup = 0;
                foreach (HidEvent e in Events)
                {
                    if (!e.IsNullEventSeparator && (currentGroup == 0))
                        newGroup1.Add(e);
                    else if (!e.IsNullEventSeparator && (currentGroup == 1))
                        newGroup2.Add(e);
                    else if (!e.IsNullEventSeparator && (currentGroup > 1))
                        newGroup3.Add(e);
                    else
                        currentGroup++;
                }
                list.Add(newGroup1);
                list.Add(newGroup2);
                list.Add(newGroup3);

                return list;
            }
        }

        public virtual HidCommand Clone()
        {
            HidCommand clone = new HidCommand();
            CopyTo(ref clone);
            return clone;
        }
        /// <summary>
        /// Copies every field. Layers get a new list with the same values, the trigger range and
        /// response params are cloned, and the events come from CloneListAndEvents. The Identifier
        /// is shared, so CompareTo reports the copy as equal to its source.
        /// </summary>
        public virtual void CopyTo(ref HidCommand clone)
        {
            clone.EventName = this.EventName;
            clone.Comment = this.Comment;
            clone.GroupName = this.GroupName;
            clone.Delay = this.Delay;
            clone.IsSequence = this.IsSequence;
            clone.Layers = new HidLayerKeyList();
            clone.Layers.AddRange(Layers);
            clone.Events = this.Events.CloneListAndEvents();
            clone.Identifier = this.Identifier;
            clone.ResponseParams = this.ResponseParams == null ? null : this.ResponseParams.Clone();
            clone.triggerRange = triggerRange.Clone();
        }
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Compares Guids only, so two commands with identical content but different identifiers
        /// are not equal, and sort order among them is arbitrary.
        /// </summary>
        public int CompareTo(HidCommand other)
        {
            return this.Identifier.CompareTo(other.Identifier);
        }
        public string LayerNames()
        {
            if (Layers.Count == 0)
                return "";
            string modeSetting = "";
            foreach (HidLayer.enLayers mode in Layers)
            {
                modeSetting += mode.ToString();
            }
            modeSetting = modeSetting.Replace("IO", "");
            modeSetting = modeSetting.Replace("UMD", "");
            if (modeSetting == "")
                return "";
            return "[" + modeSetting + "]";
        }
        public string NameAppendedData
        {
            get
            {
                if (IsSequence)
                    return "[S]";
                return "";
            }
        }
        public override string ToString()
        {
            return this.EventName;
        }
        /// <summary>
        /// Returns the same instance, so it can be chained, for example after Clone to give the
        /// copy its own identity.
        /// </summary>
        public HidCommand NewIdentifier()
        {
            Identifier = Guid.NewGuid();
            return this;
        }
    }
}
