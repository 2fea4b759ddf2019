/*
 * Describes input-device events as comparable identities, keeps lists of them, records a 3D camera
 * pose, and draws each pickable button of a 3D scene. HidEvent identifies an input by device
 * class, control kind, index, event kind and device number, and turns that identity into display
 * and script names. HidEventList stores its own clones of the events it is given and offers
 * lookups that ignore the device, the event kind, or both. ButtonElement3D holds a cloned HidEvent
 * as its key; the key's control kind picks the selection colour, and the mouse-handler methods
 * change the hover and selection flags that ColorCurrent reads.
 */
using System;
using System.Xml.XPath;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace FastWizard
{
    public class HidEvent : IEquatable<HidEvent>, ICloneable, IComparable<HidEvent> {
        public enum enHidType { Unknown = 0, Keyboard = 1, Mouse = 2, Game = 3 };
        public enum enControlType { Unknown = 0, Button = 1, Axis = 2, Hat = 3, LED = 4, Timer = 5 };
        public enum enEventType { Unknown = 0, Down = 1, Up = 2, Pulse = 3, Hold = 4 };

        public const int GameHatStart = 1;
        public const int GameHatEnd = 8;
        public const int GameHatMiddle = 0;

        public const UInt32 LEDIntensityFlag = 0x100;
        public HidEvent.enHidType typeHid;
        public HidEvent.enControlType typeControl;
        /// <summary>
        /// Read as a USB key code for keyboard buttons (through HIDKeyMapping), a 1-based number
        /// for mouse buttons and game hats, and a 0-based index into the axis name tables for axes.
        /// </summary>
        public UInt32 typeIndex;
        public HidEvent.enEventType typeEvent;
        public object typeContent;
        /// <summary>
        /// When this is non-empty, ToString returns it instead of DefaultName; equality and
        /// ordering ignore it.
        /// </summary>
        public string Name;
        public static readonly string[] GameAxisNames = {"X", "Y", "Z", "RX", "RY", "RZ", "Throttle", "Slider1", "Slider2", "Slider3", "Slider4"};
        public static readonly string[] GameHatNames = {"DXHATUP", "DXHATUPRIGHT", "DXHATRIGHT", "DXHATDOWNRIGHT", "DXHATDOWN", "DXHATDOWNLEFT", "DXHATLEFT", "DXHATUPLEFT"};
        public static readonly string[] MouseAxisNames = {"MOUSE_X", "MOUSE_Y", "MOUSE_WHEEL"};
		/// <summary>
		/// The two null events differ only in typeIndex; both satisfy IsNullEvent, and
		/// IsNullEventExtended tells them apart. The separator differs by an Unknown event kind.
		/// </summary>
		public static readonly HidEvent NullEvent = new HidEvent (HidEvent.enHidType.Unknown, HidEvent.enControlType.Unknown, 0U, enEventType.Down);
		public static readonly HidEvent NullEventExtended = new HidEvent (HidEvent.enHidType.Unknown, HidEvent.enControlType.Unknown, 1U, enEventType.Down);
		public static readonly HidEvent NullEventSeparator = new HidEvent (HidEvent.enHidType.Unknown, HidEvent.enControlType.Unknown, 0U, enEventType.Unknown);

        /// <summary>
        /// -1 is the default when no device is set; Equals, GetHashCode and CompareTo include this
        /// field.
        /// </summary>
        public int deviceNumber = -1;
		
		/// <summary>
		/// Tries the name table first, then a plain number, and returns GameAxisNames.Length (11)
		/// as "not found". For example, "RX" gives 3, "7" gives 7 and "Foo" gives 11. A numeric
		/// string can return any uint, so "20" gives 20.
		/// </summary>
		public static uint GetAxisIndexByName (string strAxisName)
		{
			for (UInt32 i = 0; i < GameAxisNames.Length; i++) {
				if (strAxisName == GameAxisNames [i])
					return i;
			}
			
			try {
				UInt32 i = Convert.ToUInt32 (strAxisName);
				return i;
			} catch (Exception) {
			}
			return (UInt32)GameAxisNames.Length;
		}
		
		/// <summary>
		/// Uses the same lookup as GetAxisIndexByName and returns 8 when nothing matches. The
		/// result is 0-based, so "DXHATUP" gives 0.
		/// </summary>
		public static uint GetHatIndexByName (string strHatName)
		{
			for (UInt32 i = 0; i < GameHatNames.Length; i++) {
				if (strHatName == GameHatNames [i])
					return i;
			}
			
			try {
				UInt32 i = Convert.ToUInt32 (strHatName);
				return i;
			} catch (Exception) {
			}
			return (UInt32)GameHatNames.Length;
		}
		
		/// <summary>
		/// Inverse of GetAxisIndexByName: an index outside the table comes back as its digits, so
		/// 20 round-trips as "20".
		/// </summary>
		public static string GetAxisNameByIndex (UInt32 index)
		{
			if (index >= GameAxisNames.Length)
				return index.ToString ();
			return GameAxisNames [index];
		}
		
		public static string GetHatNameByIndex (UInt32 index)
		{
			if (index >= GameHatNames.Length)
				return index.ToString ();
			return GameHatNames [index];
		}
		
		public HidEvent ()
		{
		}
		
		public HidEvent (HidEvent.enHidType typeHid, HidEvent.enControlType typeControl, UInt32 typeIndex)
		{
			this.typeHid = typeHid;
			this.typeControl = typeControl;
			this.typeIndex = typeIndex;
		}
		
		public HidEvent (HidEvent.enHidType typeHid, HidEvent.enControlType typeControl, UInt32 typeIndex, enEventType typeEvent)
		{
			this.typeHid = typeHid;
			this.typeControl = typeControl;
			this.typeIndex = typeIndex;
			this.typeEvent = typeEvent;
		}

        /// <summary>
        /// Name wins only when it is non-empty; a null or "" Name falls back to DefaultName.
        /// </summary>
        public override string ToString()
        {
            if (Name != null && Name != "")
                return Name;
            else
                return DefaultName();
        }

        public string GetButtonName(Parameters.KeyboardLayout langId = Parameters.KeyboardLayout.QWERTY)
        {            
            return HIDKeyMapping.GetKeyNameFromUSBCode (typeIndex, langId);
        }

		public string GetButtonScriptId(Parameters.KeyboardLayout langId = Parameters.KeyboardLayout.QWERTY)
		{
            return HIDKeyMapping.GetKeyScriptId(typeIndex, langId);
		}

		public bool IsModifierKey {
			get {
				return HIDKeyMapping.IsModifierKey(typeIndex);
			}
		}
		
		/// <summary>
		/// Builds a readable name from the device class, control kind and index. Keyboard button 4
		/// gives "USB[4]". Mouse button 2 gives "MOUSE_RIGHT", while mouse button 5 gives just
		/// "MOUSE". Game button 3 gives "DX3".
		/// </summary>
		public string DefaultName ()
		{
			string strRetVal = "";
			switch (typeHid) {
			case enHidType.Keyboard:
				switch (typeControl) {
				case enControlType.Button:
					strRetVal += "USB[" + typeIndex + "]";
					break;
				default:
					strRetVal += "?";
					break;
				}
				break;
			
			case enHidType.Mouse:
				strRetVal += "MOUSE";
				switch (typeControl) {
				case enControlType.Button:
					switch (typeIndex) {
					case 1:
						strRetVal += "_LEFT";
						break;
					case 2:
						strRetVal += "_RIGHT";
						break;
					case 3:
						strRetVal += "_CENTER";
						break;
                    }
					break;
				case enControlType.Axis:
					// Assigns instead of appending, which drops the "MOUSE" prefix: axis 2 becomes
					// "MOUSE_WHEEL".
					strRetVal = MouseAxisNames [typeIndex];
					break;
				default:
					strRetVal += "_?";
					break;
				}
				break;
			
			case enHidType.Game:
				switch (typeControl) {
				case enControlType.Button:
					strRetVal += "DX" + typeIndex;
					break;
				case enControlType.Axis:
					strRetVal += GetAxisNameByIndex (typeIndex);
					break;
				case enControlType.Hat:
					// Hat indices are 1-based here, so 1 maps to "DXHATUP". An index of 0
					// (GameHatMiddle) wraps to UInt32.MaxValue when 1 is subtracted, fails the
					// range check and produces "POV?".
					UInt32 i = typeIndex - 1;
                    if (i < GameHatNames.Length)
                        strRetVal += GameHatNames[i];
                    else
                        strRetVal += "POV?";
					break;
				default:
                    strRetVal += "?";
					break;
				}
				break;
			
			default:
                    // The null-event test runs before the separator test. The two cannot both
                    // match, because they need different event kinds.
                    if (IsNullEvent)
                        strRetVal = "Null";
                    else if (this.IsNullEventSeparator)
                        strRetVal = "Separator";
                    else
                        strRetVal += "N/A";
				break;
			}

			return strRetVal;
		}
		
		/// <summary>
		/// Only game axes 0 to 7 and mouse axes 0 to 1 have script ids, and Unknown devices give
		/// "NONE". Every other case, including any keyboard event, returns "".
		/// </summary>
		public string GetAxisScriptId ()
		{
			string strRetVal = "";
			switch (typeHid) {
			case enHidType.Game:
				switch (typeIndex) {
				case 0:
					strRetVal = "DX_X_AXIS";
					break;
				case 1:
					strRetVal = "DX_Y_AXIS";
					break;
				case 2:
					strRetVal = "DX_Z_AXIS";
					break;
				case 3:
					strRetVal = "DX_XROT_AXIS";
					break;
				case 4:
					strRetVal = "DX_YROT_AXIS";
					break;
				case 5:
					strRetVal = "DX_ZROT_AXIS";
					break;
				case 6:
					strRetVal = "DX_THROTTLE_AXIS";
					break;
				case 7:
					strRetVal = "DX_SLIDER_AXIS";
					break;
				}
				break;
			case enHidType.Mouse:
				switch (typeIndex) {
				case 0:
					strRetVal = "MOUSE_X_AXIS";
					break;
				case 1:
					strRetVal = "MOUSE_Y_AXIS";
					break;
				}
				break;
			
			case enHidType.Unknown:
				strRetVal = "NONE";
				break;
			}
			return strRetVal;
		}
		
		public bool UsesDefaultName {
			get {
				return string.IsNullOrEmpty (Name);
			}
		}
		
		public bool UsesUSBName {
			get {
				// This is true only for an unnamed keyboard button, because DefaultName uses the
				// "USB[" prefix only in that branch.
				return UsesDefaultName && ToString ().StartsWith ("USB[");
			}
		}
		
		public bool IsNullEvent {
			get {
				// typeIndex is not checked, so both NullEvent and NullEventExtended satisfy this.
				// A non-null typeContent disqualifies the event.
				return (typeHid == enHidType.Unknown && typeEvent == enEventType.Down && typeControl == enControlType.Unknown && typeContent == null);
			}
		}
		
		public bool IsNullEventExtended {
			get {
				return IsNullEvent && typeIndex != 0;
			}
		}
		
		public bool IsNullEventSeparator {
			get {
				return (typeHid == enHidType.Unknown && typeEvent == enEventType.Unknown && typeControl == enControlType.Unknown && typeContent == null);
			}
		}


		/// <summary>
		/// Creates an empty event and fills it through CopyTo, so a subclass that overrides CopyTo
		/// can extend the copy.
		/// </summary>
		public virtual HidEvent Clone ()
		{
			HidEvent result = new HidEvent ();
			CopyTo (ref result);
			return result;
		}
		
		public virtual void CopyTo (ref HidEvent clone)
		{
			clone.typeControl = typeControl;
			clone.typeContent = typeContent;
			clone.typeHid = typeHid;
			clone.typeIndex = typeIndex;
			clone.typeEvent = typeEvent;
			clone.deviceNumber = deviceNumber;
			clone.Name = Name;
		}
		
		object ICloneable.Clone ()
		{
			return Clone ();
		}
		
		/// <summary>
		/// Compares the five identity fields and ignores Name and typeContent. Two events with
		/// different names can therefore be equal.
		/// </summary>
		public bool Equals (HidEvent other)
		{
			if (other == null)
				return false;
			if (this.typeHid == other.typeHid && this.typeControl == other.typeControl && this.typeIndex == other.typeIndex && this.typeEvent == other.typeEvent && this.deviceNumber == other.deviceNumber)
				return true;
			else
				return false;
		}
		
		public override bool Equals (object obj)
		{
			if (obj == null)
				return base.Equals (obj);

			if (!(obj is HidEvent))
				throw new InvalidCastException ("The 'obj' argument is not a HidEvent object.");
			else
				return Equals (obj as HidEvent);
		}
		
		public override int GetHashCode ()
		{
			// Each field is shifted into its own bit range before XOR. Any fields that Equals
			// treats as equal give the same hash.
			return typeHid.GetHashCode () ^ (typeControl.GetHashCode () << 4) ^ (typeIndex.GetHashCode () << 8) ^ (typeEvent.GetHashCode () << 24) ^ (deviceNumber.GetHashCode () << 28);
		}
		
		public static bool operator == (HidEvent evn1, HidEvent evn2)
		{
			// The casts to object test for null by reference and keep this operator from calling
			// itself.
			if ((object)evn1 == null)
				return (object)evn2 == null;
			
			return evn1.Equals (evn2);
		}
		
		public static bool operator != (HidEvent evn1, HidEvent evn2)
		{
			if ((object)evn1 == null)
				return (object)evn2 != null;
			
			return !evn1.Equals (evn2);
		}
		
		/// <summary>
		/// Orders events by device class, then control kind, index, event kind and device number.
		/// It returns 0 exactly when Equals would return true.
		/// </summary>
		public int CompareTo (HidEvent ev)
		{
			if (ev.typeHid != this.typeHid)
				return this.typeHid.CompareTo (ev.typeHid);
			if (ev.typeControl != this.typeControl)
				return this.typeControl.CompareTo (ev.typeControl);
			if (ev.typeIndex != this.typeIndex)
				return this.typeIndex.CompareTo (ev.typeIndex);
			if (ev.typeEvent != this.typeEvent)
				return this.typeEvent.CompareTo (ev.typeEvent);
			if (ev.deviceNumber != this.deviceNumber)
				return this.deviceNumber.CompareTo (ev.deviceNumber);
			return 0;
		}
		
		/// <summary>
		/// This and the next two methods drop fields from CompareTo's key, so a Down and an Up of
		/// the same control, or the same control on two devices, compare as 0.
		/// </summary>
		public int CompareToNoEventType (HidEvent ev)
		{
			if (ev.typeHid != this.typeHid)
				return this.typeHid.CompareTo (ev.typeHid);
			if (ev.typeControl != this.typeControl)
				return this.typeControl.CompareTo (ev.typeControl);
			if (ev.typeIndex != this.typeIndex)
				return this.typeIndex.CompareTo (ev.typeIndex);
			if (ev.deviceNumber != this.deviceNumber)
				return this.deviceNumber.CompareTo (ev.deviceNumber);
			return 0;
		}
		
		public int CompareToNoDevice (HidEvent ev)
		{
			if (ev.typeHid != this.typeHid)
				return this.typeHid.CompareTo (ev.typeHid);
			if (ev.typeControl != this.typeControl)
				return this.typeControl.CompareTo (ev.typeControl);
			if (ev.typeIndex != this.typeIndex)
				return this.typeIndex.CompareTo (ev.typeIndex);
			if (ev.typeEvent != this.typeEvent)
				return this.typeEvent.CompareTo (ev.typeEvent);
			return 0;
		}

		public int CompareToNoDeviceNoEventType (HidEvent ev)
		{
			if (ev.typeHid != this.typeHid)
				return this.typeHid.CompareTo (ev.typeHid);
			if (ev.typeControl != this.typeControl)
				return this.typeControl.CompareTo (ev.typeControl);
			if (ev.typeIndex != this.typeIndex)
				return this.typeIndex.CompareTo (ev.typeIndex);
			return 0;
		}
    }
    
    
    /// <summary>
    /// Every event passed to Add is stored as a clone, so changing the caller's instance afterwards
    /// does not change the list.
    /// </summary>
    public class HidEventList : System.Collections.Generic.List<HidEvent>, ICloneable
    {
		/// <summary>
		/// This hides List.Add rather than overriding it. A call made through a
		/// List&lt;HidEvent&gt; reference, or through AddRange or Insert, stores the caller's
		/// instance without cloning.
		/// </summary>
		public new void Add (HidEvent ev)
		{
            HidEvent nev = ev.Clone();
			base.Add (nev);
		}
		
		/// <summary>
		/// Does a linear search using the full ordering, which matches on all five identity fields.
		/// </summary>
		public bool ContainsEvent (HidEvent hEv)
		{
			foreach (HidEvent ev in this) {
				if (hEv.CompareTo (ev) == 0)
					return true;
			}
			return false;
		}
		
		public bool ContainsEventNoDevice (HidEvent hEv)
		{
			foreach (HidEvent ev in this) {
				if (hEv.CompareToNoDevice (ev) == 0)
					return true;
			}
			return false;
		}
		
		public bool ContainsEventNoEventType (HidEvent hEv)
		{
			foreach (HidEvent ev in this) {
				if (hEv.CompareToNoEventType (ev) == 0)
					return true;
			}
			return false;
		}

		public bool ContainsEventNoDeviceNoEventType (HidEvent hEv)
		{
			foreach (HidEvent ev in this) {
				if (hEv.CompareToNoDeviceNoEventType (ev) == 0)
					return true;
			}
			return false;
		}
		
		
		/// <summary>
		/// List.IndexOf finds the element again through Equals. Any earlier element that Equals
		/// would match also matches the looser comparison, so the loop would have stopped there,
		/// and the index returned is ev's own.
		/// </summary>
		public int IndexOfNoDevice (HidEvent hEv)
		{
			foreach (HidEvent ev in this) {
				if (hEv.CompareToNoDevice (ev) == 0)
					return IndexOf (ev);
			}
			return -1;
		}
		
		public int IndexOfNoEventType (HidEvent hEv)
		{
			foreach (HidEvent ev in this) {
				if (hEv.CompareToNoEventType (ev) == 0)
					return IndexOf (ev);
			}
			return -1;
		}

		public int IndexOfNoDeviceNoEventType (HidEvent hEv)
		{
			foreach (HidEvent ev in this) {
				if (hEv.CompareToNoDeviceNoEventType (ev) == 0)
					return IndexOf (ev);
			}
			return -1;
		}
		
		
		/// <summary>
		/// Gives a deep copy, because Add clones each event as it inserts it.
		/// </summary>
		public HidEventList Clone ()
		{
			HidEventList retVal = new HidEventList ();
			foreach (HidEvent ev in this) {
				retVal.Add (ev); // We duplicate the object itself in the Add 
			}
			
			return retVal;
		}
		
		/// <summary>
		/// Each event is cloned here and cloned again inside Add, so the list ends up holding the
		/// second copy.
		/// </summary>
		public HidEventList CloneListAndEvents ()
		{
			HidEventList retVal = new HidEventList ();
			foreach (HidEvent ev in this) {
				retVal.Add (ev.Clone ());
			}
			
			return retVal;
		}
		
		object ICloneable.Clone ()
		{
			return Clone ();
		}
		
		/// <summary>
		/// Joins the event names with single spaces and trims the trailing one. An empty list gives
		/// "".
		/// </summary>
		public override string ToString ()
		{
			string sNameOfKeystroke = "";
			
			foreach (HidEvent ev in this) {
				sNameOfKeystroke += (ev.ToString () + " ");
			}
			
			sNameOfKeystroke = sNameOfKeystroke.TrimEnd (" ".ToCharArray ());
			
			return sNameOfKeystroke;
		}
    }


    /// <summary>
    /// The default values describe an identity pose: scale 1, rotation angle 0 about the Y axis,
    /// and no offset. IsInitialized stays false until a constructor has taken a complete set of
    /// values.
    /// </summary>
    public class CameraPosition : ICloneable
    {
        public double scale = 1.0;
        public double rotX = 0.0;
        public double rotY = 1.0;
        public double rotZ = 0.0;
        public double angle = 0.0;
        public double offX = 0.0;
        public double offY = 0.0;
        public double offZ = 0.0;

        public bool IsInitialized = false;

        public CameraPosition(double scale, double rotX, double rotY, double rotZ, double angle,
            double offX, double offY, double offZ)
        {
            this.scale = scale;
            this.rotX = rotX;
            this.rotY = rotY;
            this.rotZ = rotZ;
            this.angle = angle;
            this.offX = offX;
            this.offY = offY;
            this.offZ = offZ;
            IsInitialized = true;
        }

        /// <summary>
        /// Needs at least eight values, in the order scale, axis X/Y/Z, angle, then offset X/Y/Z.
        /// Extra entries are ignored, and a shorter array leaves the defaults and IsInitialized
        /// false.
        /// </summary>
        public CameraPosition(double[] val)
        {
            if (val.Length < 8) return;
            scale = val[0];
            rotX = val[1];
            rotY = val[2];
            rotZ = val[3];
            angle = val[4];
            offX = val[5];
            offY = val[6];
            offZ = val[7];
            IsInitialized = true;
        }

        public CameraPosition(string[] valStr)
        {
            if (valStr.Length < 8) return;

            try
            {
                scale = Convert.ToDouble(valStr[0]);
                rotX = Convert.ToDouble(valStr[1]);
                rotY = Convert.ToDouble(valStr[2]);
                rotZ = Convert.ToDouble(valStr[3]);
                angle = Convert.ToDouble(valStr[4]);
                offX = Convert.ToDouble(valStr[5]);
                offY = Convert.ToDouble(valStr[6]);
                offZ = Convert.ToDouble(valStr[7]);
            }
            catch (Exception)
            {
                return;
            }
            IsInitialized = true;
        }

        /// <summary>
        /// Reads each child transform in order, so a later child of the same kind overwrites an
        /// earlier one. Only ScaleX is taken from a scale, and rotations that are not axis-angle
        /// are skipped. IsInitialized becomes true even when the group is empty.
        /// </summary>
        public CameraPosition(Transform3DGroup transGroup)
        {
            foreach (Transform3D tr in transGroup.Children)
            {
                if (tr is ScaleTransform3D)
                {
                    ScaleTransform3D st = tr as ScaleTransform3D;
                    scale = st.ScaleX;
                }
                if (tr is RotateTransform3D)
                {
                    RotateTransform3D rt = tr as RotateTransform3D;
                    if (rt.Rotation is AxisAngleRotation3D)
                    {
                        AxisAngleRotation3D aa = rt.Rotation as AxisAngleRotation3D;
                        rotX = aa.Axis.X;
                        rotY = aa.Axis.Y;
                        rotZ = aa.Axis.Z;
                        angle = aa.Angle;
                    }
                }
                if (tr is TranslateTransform3D)
                {
                    TranslateTransform3D tt = tr as TranslateTransform3D;
                    offX = tt.OffsetX;
                    offY = tt.OffsetY;
                    offZ = tt.OffsetZ;
                }

            }
            IsInitialized = true;
        }
        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Goes through the eight-value constructor, so the copy is marked initialized even when
        /// the source was not.
        /// </summary>
        public virtual CameraPosition Clone()
        {
            CameraPosition camPos = new CameraPosition(this.scale,
                 this.rotX,
                 this.rotY,
                 this.rotZ,
                 this.angle,
                 this.offX,
                 this.offY,
                 this.offZ);
            return camPos;
        }
    }

    /// <summary>
    /// A 3D visual for one input control. Its state flags choose the colour that ColorCurrent
    /// returns, and the tooltip opens and closes with hover.
    /// </summary>
    public class ButtonElement3D : ModelVisual3D, IComparable
    {
        /// <summary>
        /// ToolTip to show information about the key.
        /// </summary>
        public ToolTip toolTip;

        private HidEvent _key;
        private ModelVisual3D _associatedModel;
        private bool _bSelectable = false;
        private bool _bSelected = false;
        private bool _bProgrammed = false;
        private bool _bMouseOver = false;
        private bool _bEnabled = true;
        private bool _bDrag = true;
        private CameraPosition _camera = null;

        // opacity (alpha) value of the button colours
        public byte alpha = 200;
        private Color _colorNormal = Colors.Transparent;
        private Color _colorOver = Colors.GreenYellow;
        private Color _colorSelected = Colors.Yellow;
        private Color _colorProgrammed = Colors.Lime;

        private static readonly Color _colorAxisSelected = Colors.Orange;
        private static readonly Color _colorButtonSelected = Colors.Yellow;

        public ButtonElement3D()
        {
            // Each colour is passed back through its setter so the alpha rule is applied to the
            // field defaults. Transparent keeps alpha 0.
            ColorNormal = ColorNormal;
            ColorOver = ColorOver;
            ColorSelected = ColorSelected;
            ColorProgrammed = ColorProgrammed;
        }

        public HidEvent Key
        {
            get { return _key; }
            set { 
                // Stores a clone of the key, so later changes to the caller's HidEvent do not
                // reach this button. A null value throws here.
                _key = value.Clone();
                if (_key.typeControl == HidEvent.enControlType.Axis)
                {
                    // For an axis, alpha is raised to 255 before the orange is assigned, so the
                    // axis selection colour becomes fully opaque.
                    alpha = 255;
                    ColorSelected = _colorAxisSelected;
                } else
                {
                    ColorSelected = _colorButtonSelected;
                    alpha = 200;
                }
            }
        }

        public ModelVisual3D AssociatedModel
        {
            get { return _associatedModel; }
            set { _associatedModel = value; }
        }

        public bool IsSelectable
        {
            get { return _bSelectable; }
            set { _bSelectable = value; }
        }

        public bool IsSelected
        {
            get { return _bSelected; }
            // A button that is not selectable always stores false. The flag needs to be set before
            // selection is requested.
            set { _bSelected = (IsSelectable) ? value : false; }
        }

        public bool IsProgrammed
        {
            get { return _bProgrammed; }
            set { _bProgrammed = value; }
        }

        public bool IsEnabled
        {
            get { return _bEnabled; }
            set { _bEnabled = value; }
        }

        public bool IsMouseOver
        {
            get { return _bMouseOver; }
        }

        public Color ColorNormal
        {
            get { return _colorNormal; }
            set { _colorNormal = value; if (_colorNormal.A != 0)  _colorNormal.A = alpha; }
        }

        public Color ColorOver
        {
            get { return _colorOver; }
            set { _colorOver = value; if (_colorOver.A != 0)  _colorOver.A = alpha; }
        }

        public Color ColorSelected
        {
            get { return _colorSelected; }
            set { _colorSelected = value; if (_colorSelected.A != 0)  _colorSelected.A = alpha; }
        }

        public Color ColorProgrammed
        {
            get { return _colorProgrammed; }
            set { _colorProgrammed = value; if (_colorProgrammed.A != 0)  _colorProgrammed.A = alpha; }
        }

        public Color ColorCurrent
        {
            get
            {
                // Hover takes priority, then selection, then the programmed state, then the normal
                // colour.
                if (IsMouseOver) return ColorOver;
                if (IsSelected) return ColorSelected;
                if (IsProgrammed) return ColorProgrammed;
                return ColorNormal;
            }
        }

        public CameraPosition Camera
        {
            get { return _camera; }
            set { _camera = value; }
        }

        public bool CanDrag
        {
            get { return _bDrag; }
        }

        public void MouseEnter()
        {
            _bMouseOver = true;
            if (toolTip != null) toolTip.IsOpen = true;
        }

        public void MouseLeave()
        {
            _bMouseOver = false;
            if (toolTip != null) toolTip.IsOpen = false;
        }

        public void MouseMove()
        {
            //*** mouse moved while the mouse is over the button
        }

        public void MouseLeftButtonDown(int clickCount)
        {
            // Reacts only to a single click, so the second click of a double-click does not toggle
            // selection back.
            if (clickCount != 1) return;

            if (_bSelectable)
            {
                _bSelected = !_bSelected;
                // Hover is cleared so that ColorCurrent shows the new selection state straight
                // away instead of the hover colour.
                _bMouseOver = false;
            }
            //*** mouse left button was clicked while the mouse is over the button
        }

        public void MouseLeftButtonUp() {
            //*** mouse left button was released while the mouse is over the button
        }

        public void MouseRightButtonDown()
        {
            //*** mouse right button was clicked while the mouse is over the button
        }

        public void MouseRightButtonUp()
        {
            //*** mouse right button was released while the mouse is over the button
        }

        public int CompareTo(object obj)
        {
            // Buttons are ordered by their keys, using HidEvent.CompareTo.
            if (obj is ButtonElement3D)
                return Key.CompareTo(((ButtonElement3D)obj).Key); 
	        else
	        {
                try
                {
                    // A number is read as a game-button index. The event built from it has Unknown
                    // event kind and device number -1, so a result of 0 also requires the key to
                    // have those values. Anything that does not convert raises ArgumentException.
                    UInt32 iKey = Convert.ToUInt32(obj);
                    return _key.CompareTo(new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, iKey));
                } catch (Exception)
                {
                    throw new ArgumentException("Object is not a number");
                }
	        }
        }

        public override string ToString()
        {
            return _key.ToString();
        }
    }
}
