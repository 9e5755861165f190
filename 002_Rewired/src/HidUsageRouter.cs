/// <summary>
/// Classifies a raw HID element by usage page and usage so each control maps to an axis,
/// button or hat switch; anything it does not recognise is rejected.
/// </summary>
internal class HidUsageRouter
{
    /// <summary>
    /// Dispatches on the usage page to the matching per-page check. Any page other than 0x0001,
    /// 0x0002, 0x0005 and 0x000C falls through to false, so no usage on page 0x0009 is ever analog.
    /// Example: page 0x0001 with usage 0x31 goes to GenericDesktop.IsAxis and returns true.
    /// </summary>
    public static bool IsAnalogUsage(ushort usagePage, ushort usage)
    {
        switch (usagePage)
        {
            case 0x0001:
                return GenericDesktop.IsAxis(usage);
            case 0x0002:
                return SimulationControls.IsAnalogUsage(usage);
            case 0x0005:
                return GameControls.IsAnalogUsage(usage);
            case 0x000C:
                return ConsumerControls.IsAnalogUsage(usage);
        }
        
        return false;
    }
    
    
    /// <summary>
    /// Uses the same dispatch as IsAnalogUsage, except that page 0x0009 accepts every usage with no
    /// per-usage check. On each page the usages accepted here never overlap the ones IsAnalogUsage
    /// accepts, so a control can never be classed as both.
    /// </summary>
    public static bool IsButtonUsage(ushort usagePage, ushort usage)
    {
        switch (usagePage)
        {
            case 0x0001:
                if (GenericDesktop.IsButton(usage)) return true;
                return false;
            case 0x0002:
                if (SimulationControls.IsButtonUsage(usage)) return true;
                return false;
            case 0x0005:
                return GameControls.IsButtonUsage(usage);
            case 0x0009:
                return true;
            case 0x000C:
                return ConsumerControls.IsButtonUsage(usage);
        }
        
        return false;
    }
    
    
    /// <summary>
    /// Accepts only pages 0x0001, 0x0002 and 0x0005. Pages 0x0009 and 0x000C return false here even
    /// though IsButtonUsage can return true for them, so gating on this method first would drop
    /// those controls.
    /// </summary>
    public static bool IsSupportedPage(ushort usagePage)
    {
        switch (usagePage)
        {
            case 0x0001:
            case 0x0002:
            case 0x0005:
                return true;
        }
        
        return false;
    }
    
    
    /// <summary>
    /// Only usage 0x0039 on page 0x0001 counts, and any other usage breaks out to the shared false.
    /// That usage sits between the ranges GenericDesktop.IsAxis accepts and is not one of
    /// IsButton's usages, so this method alone reports it.
    /// </summary>
    public static bool IsHatSwitchUsage(ushort usagePage, ushort usage)
    {
        switch (usagePage)
        {
            case 0x0001:
                if (usage == 0x0039) return true;
                break;
        }
        return false;
    }
    
    
    public static class GenericDesktop
    {
        /// <summary>
        /// Returns true for usages 0x04, 0x05 and 0x08 only. It takes no page argument, so the
        /// caller must already know the usage is on page 0x0001.
        /// </summary>
        public static bool IsJoystick(ushort usage)
        {
            switch (usage)
            {
                case 0x04:
                case 0x05:
                case 0x08:
                    return true;
                default:
                    return false;
            }
        }
        
        public static bool IsAxis(ushort usage)
        {
            // 0x30-0x38 and 0x40-0x46 are axes
            
            if (usage < 0x30) return false; // none of these are axis
            if (usage <= 0x38) return true; // all of these are axis controls
            
            // Example: 0x39 gets past the first two checks and stops here as false. So do 0x3D and
            // 0x3E, which IsButton claims instead.
            if (usage < 0x40) return false; // none of these are axis
            if (usage <= 0x46) return true; // all of these are vector controls
            
            return false;
        }
    
      
        /// <summary>
        /// Accepts 0x3D, 0x3E and 0x90 to 0x93, none of which fall in IsAxis's ranges, so page
        /// 0x0001 never reports one control as both an axis and a button.
        /// </summary>
        public static bool IsButton(ushort usage)
        {
            if (usage == 0x3d)      // Start
            {
              return true;
            }
            
            
            if (usage == 0x3e)      // Select
            {
              return true;
            }
            
            
            if (usage >= 0x90 && usage <= 0x93) // D-pad
            {
                return true;
            }
            
            
            return false;
        }
    }
    
    
    public static class SimulationControls
    {
        /// <summary>
        /// The checks run in ascending order, so each test needs only one bound. Together with
        /// IsButtonUsage this splits every usage from 0xB0 to 0xD0 into exactly one of axis or
        /// button, and anything outside that span is neither. Example: 0xB4 is not below 0xB0, is
        /// above 0xB2, is not 0xB5 or 0xB6, and is below 0xB8, so it returns false.
        /// </summary>
        public static bool IsAnalogUsage(ushort usage)
        {
            if (usage < 0xB0) return false; // none of these are axes
            if (usage <= 0xB2) return true; // all of these are axes
            
            if (usage == 0xB5 || usage == 0xB6) return true;
            
            if (usage < 0xB8) return false; // none of these are axes
            if (usage <= 0xBB) return true; // all of these are axes
            
            if (usage == 0xBF) return true;
            
            // Example: 0xC0 is past 0xBB and is not 0xBF, then falls below 0xC3, so it is rejected
            // here and left to IsButtonUsage.
            if (usage < 0xC3 || usage > 0xD0) return false; // none of these are axes
            
            return true; // all of these are axes
        }
        
        
        
        /// <summary>
        /// Accepts exactly the gaps that IsAnalogUsage leaves: 0xB3 to 0xB4, 0xB7, 0xBC to 0xBE and
        /// 0xC0 to 0xC2. Example: 0xB5 passes the first two checks, is not 0xB7 and is below 0xBC,
        /// so it returns false.
        /// </summary>
        public static bool IsButtonUsage(ushort usage)
        {
            if (usage < 0xB3) return false; // none of these are buttons
            if (usage <= 0xB4) return true; // all of these are buttons

            if (usage == 0xB7) return true;
            if (usage < 0xBC) return false; // none of these are buttons
            if (usage <= 0xBE) return true; // all of these are buttons
            
            if (usage < 0xC0) return false; // none of these are buttons
            if (usage <= 0xC2) return true; // all of these are buttons
            
            return false;
        }
    }

    
    
    public static class ConsumerControls
    {
        public static bool IsAnalogUsage(ushort usage)
        {
            // The usage is ignored, so no control on page 0x000C ever becomes an axis.
            return false; // no axes
        }
        
        
        public static bool IsButtonUsage(ushort usage)
        {
            // Membership is an explicit list with gaps. For example, 0x86 and 0xBA are absent and
            // return false, and any value above 0x23C also falls through to false.
            switch (usage)
            {
                case 0x20: case 0x21: case 0x22:
                case 0x30: case 0x31: case 0x32: case 0x33: case 0x34: case 0x35:
                case 0x40: case 0x41: case 0x42: case 0x43: case 0x44: case 0x45: case 0x46: case 0x47: case 0x48:
                case 0x60: case 0x61: case 0x62: case 0x63: case 0x64: case 0x65: case 0x66:
                case 0x81: case 0x82: case 0x83: case 0x84: case 0x85:
                case 0x87: case 0x88: case 0x89: case 0x8a: case 0x8b: case 0x8c: case 0x8d: case 0x8e: case 0x8f:
                case 0x90: case 0x91: case 0x92: case 0x93: case 0x94: case 0x95: case 0x96: case 0x97:
                case 0x98: case 0x99: case 0x9a: case 0x9b: case 0x9c: case 0x9d: case 0x9e:
                case 0xa0: case 0xa1: case 0xa2: case 0xa3: case 0xa4:
                case 0xb0: case 0xb1: case 0xb2: case 0xb3: case 0xb4: case 0xb5: case 0xb6: case 0xb7: case 0xb8: case 0xb9:
                case 0xbb: case 0xbc: case 0xbe:
                case 0xc0: case 0xc1: case 0xc2: case 0xc3: case 0xc4: case 0xc5: case 0xc6: case 0xc7:
                case 0xc8: case 0xc9: case 0xca: case 0xcb: case 0xcc: case 0xcd: case 0xce:
                case 0xe2:
                case 0xe5: case 0xe6: case 0xe7: case 0xe8: case 0xe9: case 0xea:
                case 0xf0:
                case 0xf2: case 0xf3: case 0xf4: case 0xf5:
                    return true;
                case 0x100: case 0x102: case 0x104: case 0x106: case 0x107: case 0x108:
                case 0x143:
                case 0x150: case 0x151: case 0x152: case 0x153: case 0x154: case 0x155:
                case 0x171: case 0x172: case 0x173: case 0x174:
                case 0x181: case 0x182: case 0x183: case 0x184: case 0x185: case 0x186: case 0x187: case 0x188: case 0x189:
                case 0x18a: case 0x18b: case 0x18c: case 0x18d: case 0x18e: case 0x18f: case 0x190: case 0x191: case 0x192:
                case 0x193: case 0x194: case 0x195: case 0x196: case 0x197: case 0x198: case 0x199: case 0x19a: case 0x19b:
                case 0x19c: case 0x19d: case 0x19e: case 0x19f: case 0x1a0: case 0x1a1: case 0x1a2:
                case 0x1a4: case 0x1a5:
                case 0x201: case 0x202: case 0x203: case 0x204: case 0x205: case 0x206: case 0x207: case 0x208: case 0x209:
                case 0x21a: case 0x21b: case 0x21c: case 0x21d: case 0x21e: case 0x21f: case 0x220: case 0x221: case 0x222:
                case 0x223: case 0x224: case 0x225: case 0x226: case 0x227: case 0x228: case 0x229: case 0x22a: case 0x22b:
                case 0x22c: case 0x22d: case 0x22e: case 0x22f: case 0x230: case 0x231: case 0x232: case 0x233: case 0x234:
                case 0x235: case 0x236: case 0x237: case 0x238: case 0x239: case 0x23a: case 0x23b: case 0x23c:
                    return true;
            }
            
               
            return false;
        }
    }
    
    
    public static class GameControls
    {
        /// <summary>
        /// Accepts 0x21 to 0x29 only. IsButtonUsage takes the next run, 0x2A to 0x36, so the two
        /// sets never overlap and usages outside 0x21 to 0x36 are neither.
        /// </summary>
        public static bool IsAnalogUsage(ushort usage)
        {
            switch (usage)
            {
                case 0x21:
                case 0x22:
                case 0x23:
                case 0x24:
                case 0x25:
                case 0x26:
                case 0x27:
                case 0x28:
                case 0x29:
                    return true;
                default:
                    return false;
            }
        }
        
        
        public static bool IsButtonUsage(ushort usage)
        {
            switch (usage)
            {
                case 0x2A:
                case 0x2B:
                case 0x2C:
                case 0x2D:
                case 0x2E:
                case 0x2F:
                case 0x30:
                case 0x31:
                case 0x32:
                case 0x33:
                case 0x34:
                case 0x35:
                case 0x36:
                    return true;
                default:
                    return false;
            }
        }
    }
}
