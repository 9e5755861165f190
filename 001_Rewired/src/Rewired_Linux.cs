using UnityEngine;
using System;

#region Linux Input Sources

internal class LinuxJoystickDataSource_Axis : KeyInput {

    public readonly AxisCalibration calibration; // abs axis info
    private readonly TimedRange absCalData; // value range for relative axes
    private bool isRelative; // set to true for relative axes, else false
    private double lastUpdateTimeStamp; // the last time the value was updated
    
    #region JoystickDataSource

    public bool IsRelative {
        get { return isRelative; }
    }

    public float Value {
        get {
            if(calibration.IsAbsolute) {
                // A centered absolute axis reports 0
                if(Position == calibration.Zero) return 0f;
                return Rewired.Utils.MathTools.ValueInNewRange(Position, calibration.Min, calibration.Max, -1f, 1f);
            }
            // If axis is neither absolute nor relative, return raw value
            if(!isRelative) {
                return Position;
            }
            // Reset a relative axis to its baseline once the timeout has passed
            int baseline = (absCalData != null) ? absCalData.Baseline : 0;
            // A timeout of zero or less keeps the accumulated position indefinitely; otherwise an
            // axis with no update within the timeout falls back to its baseline.
            if(absCalData != null && absCalData.TimeoutSeconds > 0f && Rewired.ReInput.realTime > lastUpdateTimeStamp + absCalData.TimeoutSeconds) {
                Position = baseline;
            }
            // If not calibration data, return raw value
            if(absCalData == null) {
                return Position;
            }
            return Rewired.Utils.MathTools.ValueInNewRange(Position, absCalData.Minimum, absCalData.Maximum, -1f, 1f);
        }
    }

    #endregion

    #region Constructors

    private LinuxJoystickDataSource_Axis(int keyCode, TimedRange relInfo = null) : base(keyCode) { // default constructor for rel axes
        calibration = AxisCalibration.CreateEmpty();
        absCalData = relInfo;
        Refresh(0, Rewired.ReInput.realTime);
    }

    private LinuxJoystickDataSource_Axis(int keyCode, NativeRecord absInfo) : base(keyCode) { // constructor for abs axes
        // The implicit conversion from NativeRecord runs here, so a null record leaves calibration
        // null and Value would then fail on it.
        this.calibration = (AxisCalibration)absInfo;
        Refresh(absInfo.Value, Rewired.ReInput.realTime);
    }

    #endregion
    
    public void Refresh(int value, double timestamp) {
        Position = value;
        lastUpdateTimeStamp = timestamp;
        // IsHeld is only ever set here, never cleared, so it records that the axis has reported a
        // non-zero value at least once.
        if (!IsHeld && value != 0) {
            IsHeld = true;
        }
    }

    public void AddDelta(int value, double timestamp) {
        // Relative axes accumulate deltas into Position, so a timeout reset elsewhere is needed to
        // bring them back.
        Refresh(Position + value, timestamp);
    }

    #region static functions

    public static LinuxJoystickDataSource_Axis Create(int keyCode) {
        return new LinuxJoystickDataSource_Axis(keyCode, (TimedRange)null);
    }

    public static LinuxJoystickDataSource_Axis CreateRelative(int keyCode, TimedRange calData) {
        LinuxJoystickDataSource_Axis relAxis = new LinuxJoystickDataSource_Axis(keyCode, calData);
        // Set after construction, so the constructor's initial Refresh runs while the axis is
        // still treated as non-relative.
        relAxis.isRelative = true;
        return relAxis;
    }

    public static LinuxJoystickDataSource_Axis CreateAbsolute(int keyCode, NativeRecord absInfo) {
        return new LinuxJoystickDataSource_Axis(keyCode, absInfo);
    }
    #endregion
}

// Abs axis info
internal class AxisCalibration { // abs axis info
    public readonly bool IsAbsolute; // Is the abs axis info valid?
    public readonly int Min; // abs axis minimum
    public readonly int Max; // abs axis maximum

    public int Fuzz;
    public int Flat;
    public readonly int Resolution;

    public readonly int Zero; // computed value for center

    //---

    public static AxisCalibration Create(int min, int max, int fuzz, int flat, int resolution) {
        return new AxisCalibration(min, max, fuzz, flat, resolution);
	}
	
    public static AxisCalibration CreateEmpty() {
        return new AxisCalibration();
	}
	
    private AxisCalibration() { // empty abs axis info
        IsAbsolute = false;
    }

    private AxisCalibration(int min, int max, int fuzz, int flat, int resolution) { // valid abs axis info
        this.IsAbsolute = true;
        this.Min = min;
        this.Max = max;
        this.Fuzz = fuzz;
        this.Flat = flat;
        this.Resolution = resolution;
        // calculate zero point
        if (min >= max) { min = short.MinValue; max = short.MaxValue; } // min or max are invalid, so use the signed 16-bit range
        if ((min < 0) && (max > 0)) {
            // The midpoint: with min -32768 and max 32767 this gives (32767 + 1 - 32768) >> 1 = 0,
            // and with -100..200 it gives 50.
            this.Zero = ((max + 1 + min) >> 1); // min is negative and max is positive
        } else if ((min < max) && (max > 0)) {
            // For a range of 0..255 this gives (255 + 1) >> 1 = 128.
            this.Zero = ((max + 1) >> 1); // use max/2 if max is positive and min is not negative
        }
        else this.Zero = 0;
    }

    public override string ToString() {
        if (this.IsAbsolute) {
            return "isAbsolute: " + this.IsAbsolute + " Min: " + Min + " Max: " + Max + " Zero: " + Zero
                + " Fuzz: " + Fuzz + " Flat: " + Flat + " Res: " + Resolution;
        }
        return "isAbsolute: " + this.IsAbsolute;
    }
	
    //---
    public static implicit operator AxisCalibration (NativeRecord source) {
        if (source == null) return null;
        // A null record yields a null calibration.
        return Create(source.Minimum, source.Maximum, source.Fuzz, source.Flat, source.Resolution);
    }
}


internal class DefaultAxis : KeyInput {

    public DefaultAxis() : base(0) {
    }
}

internal class ButtonInput : KeyInput {

    private Rewired.ButtonLoopSet pollingButtonLoopSet;

    public ButtonInput(int keyCode, int initialValue) : base(keyCode) {
        this.pollingButtonLoopSet = new Rewired.ButtonLoopSet(Rewired.ReInput.configVars.updateLoop, 1);
        Refresh(initialValue, Rewired.ReInput.realTime);
    }
    
    public bool Value {
        get { return pollingButtonLoopSet.Current.effectiveValue[0]; }
    }

    public void SetUpdateLoop(Rewired.UpdateLoopType updateLoop) {
        pollingButtonLoopSet.SetUpdateLoop(updateLoop);
    }

    public void ClearPressedFlag() {
        // Clears only the current update loop's pressed flag.
        pollingButtonLoopSet.Current.ClearWasTrueThisFrame();
    }


    public void Refresh(int value, double timestamp) {
        Position = value;
        if (!IsHeld && value > 0) {
            IsHeld = true;
        }
        // Only the first slot of the loop set is used; any positive value counts as pressed.
        pollingButtonLoopSet.SetValue(0, value > 0, timestamp);
    }

    
}

internal class DirectionalPad: KeyInput {
    // Serial Axis tied to X and Y Axis to determine angle

    public readonly int SecondKeyCode; // id of the related Y Axis
    private int relatedValue; // raw value of related axis
    private AxisCalibration xAxisInfo; // absolute axis information of x axis
    private AxisCalibration yAxisInfo; // absolute axis information of y axis
    private double centerBlockEndTime; // time until which center values are ignored
    private bool ignoreCenter; // True to ignore center values at the beginning

    public int Angle {
        get {
            // Returns -1 only when both axes read exactly zero.
            if (Position == 0 && relatedValue == 0) {
                // neither x nor y axis are deflected, no angle is indicated
                return (-1);
            } else { 
                // calculate angle from axis state and convert it in 0.01 degrees, 0 degrees is top, increases clockwise
                int hatAngle = (int)(Math.Atan2(((double)Position), ((double)(relatedValue * -1f))) * 180d / Math.PI);
                if (hatAngle < 0) {
                    hatAngle += 360; // negative angles to 360° - abs(negAngle), (-90° results in 360° - 90° = 270°)
                }
                // The result lies between 0 and 35900 in steps of 100, because the angle is
                // truncated to whole degrees before scaling.
                return hatAngle * 100;
            }
        }
    }
    
    public DirectionalPad(int keyCodeX, int keyCodeY, NativeRecord absInfoX, NativeRecord absInfoY)
    : base(keyCodeX) {
        SecondKeyCode = keyCodeY;
        xAxisInfo = absInfoX;
        yAxisInfo = absInfoY;
        double timestamp = Rewired.ReInput.realTime;
        // These calls happen while the center block is active, so they leave both values at their
        // default of zero.
        UpdateAxis(0, 0, timestamp);
        UpdateAxis(0, 1, timestamp);
        // This uses unscaled time, while the timestamps passed in use realTime; only unscaled time
        // decides when the block ends.
        centerBlockEndTime = Rewired.ReInput.time.unscaledTime + 1d; // give one second until center is used
        ignoreCenter = true; // on start, ignore center values to avoid centered position
    }

    public void UpdateAxis(int value, int axis, double timestamp) {
        // if the center value is still blocked, check whether the block time is over
        if (ignoreCenter && Rewired.ReInput.time.unscaledTime > centerBlockEndTime) {
            ignoreCenter = false;
        }

        // if center values should be blocked, change nothing
        if (ignoreCenter) {
            return;
        }

        if (axis == 0) {
            // X-Axis
            Position = value;
        } 
        else { 
            // Y-Axis
            relatedValue = value;
        }
        
        if (!IsHeld && value != 0) {
            IsHeld = true;
        }
    }
}

#endregion
