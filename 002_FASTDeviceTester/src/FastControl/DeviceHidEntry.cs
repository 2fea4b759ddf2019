/*
 * Holds the identity shared by HID capabilities and input values, which is a usage page, a usage
 * within it and a control number. Hashing, equality and ordering all come from those three fields.
 * IsButton, IsAxis and IsHat classify a control by its page and usage. ToString maps known usages
 * to short display names.
 */
using System;

namespace FastControl
{
    /// <summary>
    /// Subclasses fill usage, usagePage and ControlNo. The members here derive everything else from
    /// those three fields.
    /// </summary>
    public abstract class DeviceHidEntry : IEquatable<DeviceHidEntry>, IComparable<DeviceHidEntry>
    {
        /// <summary>
        /// Usage id within the page. Together with usagePage and ControlNo it forms the entry's
        /// identity.
        /// </summary>
        public UInt16 usage;
        public UInt16 usagePage;
        /// <summary>
        /// Tells apart controls that share a page and usage. It stays 0 unless a subclass copies a
        /// value in.
        /// </summary>
        public int ControlNo = 0;

        public override int GetHashCode()
        {
            // XOR of usage in the low 16 bits, the page shifted to bit 16 and the control number
            // shifted to bit 24. Example: page 1, usage 0x30, control 2 gives 0x30 ^ 0x10000 ^
            // 0x2000000 = 0x2010030.
            return usage.GetHashCode() ^ (usagePage.GetHashCode() << 16) ^ (ControlNo.GetHashCode() << 24);
        }

        /// <summary>
        /// Two entries are equal when their hash codes match, so equality follows the same three
        /// fields as GetHashCode. A null argument throws when other.GetHashCode() is called.
        /// </summary>
        public bool Equals(DeviceHidEntry other)
        {
            return GetHashCode() == other.GetHashCode();
        }

        /// <summary>
        /// Entries are ordered by page, then by usage, and then by ControlNo.
        /// </summary>
        public int CompareTo(DeviceHidEntry other)
        {
            // Example: page 1 usage 0x31 sorts after page 1 usage 0x30, and before any page 2
            // entry whatever their control numbers.
            if (usagePage.CompareTo(other.usagePage) == 0)
            {
                if (usage.CompareTo(other.usage) == 0)
                {
                    return ControlNo.CompareTo(other.ControlNo);
                }

                return usage.CompareTo(other.usage);
            }
            else
            {
                return usagePage.CompareTo(other.usagePage);
            }
       }

        /// <summary>
        /// True for every usage on the button page, whatever its usage number.
        /// </summary>
        public bool IsButton
        {
            get
            {
                return usagePage == (UInt16)UsagePage.BUTTON;
            }
        }

        /// <summary>
        /// True only for the listed axis-like usages on the generic, simulation and game pages. Any
        /// other page, including buttons, and any unlisted usage on those pages, such as the hat
        /// switch, ends at the final return false.
        /// </summary>
        public bool IsAxis
        {
            get
            {
                // Each inner switch returns true on a match. An unmatched usage breaks out to the
                // shared false result.
                switch ((UsagePage)this.usagePage)
                { 
                    case  UsagePage.GENERIC:
                    {
                        switch((UsageGeneric)usage)
                        {
                            case UsageGeneric.X: 
                            case UsageGeneric.Y: 
                            case UsageGeneric.Z:
                            case UsageGeneric.RX:
                            case UsageGeneric.RY:
                            case UsageGeneric.RZ:
                            case UsageGeneric.SLIDER:
                            case UsageGeneric.DIAL:
                            case UsageGeneric.WHEEL:
                            case UsageGeneric.VX:
                            case UsageGeneric.VY:
                            case UsageGeneric.VZ:
                                return true; 
                        }
                        break;
                    }
                    case UsagePage.SIMULATION:
                    {
                        switch((UsageSimulation)usage)
                        {
                            case UsageSimulation.AILERON:
                            case UsageSimulation.AILERON_TRIM:
                            case UsageSimulation.ANTI_TORQUE_CONTROL:
                            case UsageSimulation.COLLECTIVE_CONTROL:
                            case UsageSimulation.DIVE_BRAKE:
                            case UsageSimulation.ELEVATOR:
                            case UsageSimulation.ELEVATOR_TRIM: 
                            case UsageSimulation.RUDDER: 
                            case UsageSimulation.THROTTLE:
                            case UsageSimulation.TOE_BRAKE:
                            case UsageSimulation.WING_FLAPS:
                            case UsageSimulation.ACCELERATOR:
                            case UsageSimulation.BRAKE:
                            case UsageSimulation.CLUTCH:
                            case UsageSimulation.SHIFTER:
                            case UsageSimulation.STEERING:
                            case UsageSimulation.TURRET_DIRECTION:
                            case UsageSimulation.BARREL_ELEVATION:
                            case UsageSimulation.DIVE_PLANE:
                            case UsageSimulation.BALLAST:
                            case UsageSimulation.BICYCLE_CRANK:
                            case UsageSimulation.HANDLE_BARS:
                            case UsageSimulation.FRONT_BRAKE:
                            case UsageSimulation.REAR_BRAKE:
                                return true;
                        }
                        break;
                    }
                    case UsagePage.GAME:
                    {
                        switch((UsageGame)usage)
                        {
                            case UsageGame.TURN_RIGHT_LEFT:
                            case UsageGame.PITCH_FORWARD_BACKWARD:
                            case UsageGame.ROLL_RIGHT_LEFT:
                            case UsageGame.MOVE_RIGHT_LEFT:
                            case UsageGame.MOVE_FORWARD_BACKWARD:
                            case UsageGame.MOVE_UP_DOWN:
                            case UsageGame.LEAN_RIGHT_LEFT:
                            case UsageGame.LEAN_FORWARD_BACKWARD:
                                  return true;
                        }
                        break;
                    }

                }
                return false;
            }
        }

        /// <summary>
        /// Only the generic hat switch usage counts as a hat, and IsAxis never reports it as an
        /// axis.
        /// </summary>
        public bool IsHat
        {
            get
            {
                return ((usagePage == (UInt16)UsagePage.GENERIC) && (usage == (UInt16)UsageGeneric.HATSWITCH));
            }
        }


        /// <summary>
        /// Returns a short control name. Known usages of the generic, simulation and game pages map
        /// to fixed labels, buttons give their bare usage number, and unlisted usages or pages fall
        /// back to an "Unknown" label.
        /// </summary>
        public override string ToString()
        {
            string ret;
            try
            {
                // Casting to the page enum keeps unnamed values, and they reach the default
                // branch.
                switch ((UsagePage)usagePage)
                {
                    case UsagePage.GENERIC:
                        {
                            switch ((UsageGeneric)usage)
                            {
                                case UsageGeneric.X: ret = "X"; break;
                                case UsageGeneric.Y: ret = "Y"; break;
                                case UsageGeneric.Z: ret = "Z"; break;
                                case UsageGeneric.RX: ret = "Rx"; break;
                                case UsageGeneric.RY: ret = "Ry"; break;
                                case UsageGeneric.RZ: ret = "Rz"; break;
                                case UsageGeneric.VX: ret = "Vx"; break;
                                case UsageGeneric.VY: ret = "Vy"; break;
                                case UsageGeneric.VZ: ret = "Vz"; break;
                                // Sliders are the only control whose name includes the control
                                // number, so sliders sharing one usage are told apart; ControlNo 1
                                // gives "Slider1".
                                case UsageGeneric.SLIDER: ret = "Slider" + ControlNo.ToString(); break;
                                case UsageGeneric.DIAL: ret = "Dial"; break;
                                case UsageGeneric.WHEEL: ret = "Wheel"; break;
                                // The hat switch gets a name here even though IsAxis excludes it.
                                case UsageGeneric.HATSWITCH: ret = "POV/Hat"; break;
                                default: ret = "Generic Unknown"; break;
                            }
                            break;
                        }
                    case UsagePage.SIMULATION:
                        {
                            switch ((UsageSimulation)usage)
                            {
                                case UsageSimulation.AILERON: ret = "Aileron"; break;
                                case UsageSimulation.AILERON_TRIM: ret = "Aileron Trim"; break;
                                case UsageSimulation.ANTI_TORQUE_CONTROL: ret = "Anti Torque"; break;
                                case UsageSimulation.COLLECTIVE_CONTROL: ret = "Collective Control"; break;
                                case UsageSimulation.DIVE_BRAKE: ret = "Dive Brake"; break;
                                case UsageSimulation.ELEVATOR: ret = "Elevator"; break;
                                case UsageSimulation.ELEVATOR_TRIM: ret = "Elevator Trim"; break;
                                case UsageSimulation.RUDDER: ret = "Rudder"; break;
                                case UsageSimulation.THROTTLE: ret = "Throttle"; break;
                                case UsageSimulation.TOE_BRAKE: ret = "Toe Brake"; break;
                                case UsageSimulation.WING_FLAPS: ret = "Wing Flaps"; break;
                                case UsageSimulation.ACCELERATOR: ret = "Accelerator"; break;
                                case UsageSimulation.BRAKE: ret = "Brake"; break;
                                case UsageSimulation.CLUTCH: ret = "Clutch"; break;
                                case UsageSimulation.SHIFTER: ret = "Shifter"; break;
                                case UsageSimulation.STEERING: ret = "Steering"; break;
                                case UsageSimulation.TURRET_DIRECTION: ret = "Turret Direction"; break;
                                case UsageSimulation.BARREL_ELEVATION: ret = "Barrle Elevation"; break;
                                case UsageSimulation.DIVE_PLANE: ret = "Dive Plane"; break;
                                case UsageSimulation.BALLAST: ret = "Ballast"; break;
                                case UsageSimulation.BICYCLE_CRANK: ret = "Bicycle Crank"; break;
                                case UsageSimulation.HANDLE_BARS: ret = "Handle Bars"; break;
                                case UsageSimulation.FRONT_BRAKE: ret = "Fron Brake"; break;
                                case UsageSimulation.REAR_BRAKE: ret = "Rear Brake"; break;
                                default: ret = "Simulation Unknown"; break;
                            }
                            break;
                        }
                    case UsagePage.BUTTON:
                            {
                                // Buttons give only their number, e.g. "5".
                                // DeviceInputValue.StrName adds the "Button" prefix.
                                ret = usage.ToString();
                        }
                        break;
                    case UsagePage.GAME: 
                        {
                            switch ((UsageGame)usage)
                            {
                                case UsageGame.TURN_RIGHT_LEFT: ret = "Turn Right/Left"; break;
                                case UsageGame.PITCH_FORWARD_BACKWARD: ret = "Pitch Forward/Backward"; break;
                                case UsageGame.ROLL_RIGHT_LEFT: ret = "Roll Right/Left"; break;
                                case UsageGame.MOVE_RIGHT_LEFT: ret = "Move Right/Left"; break;
                                case UsageGame.MOVE_FORWARD_BACKWARD: ret = "Move Forward/Backward"; break;
                                case UsageGame.MOVE_UP_DOWN: ret = "Move Up/Down"; break;
                                case UsageGame.LEAN_RIGHT_LEFT: ret = "Lean Right/Left"; break;
                                case UsageGame.LEAN_FORWARD_BACKWARD: ret = "Lean Forward/Backward"; break;
                                default: ret = "Game Unknown"; break;
                            }
                            break;
                        }
                    // Any page other than the four handled above gives "UsagePage Unknown".
                    default:
                        ret = "UsagePage Unknown";
                        break;
                }
            }
            catch (Exception )
            {
                ret = "UsagePage Unsupported";
            }

            return ret;

        }
    }
}
