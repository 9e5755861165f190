using System;
using Rewired;
using Rewired.Data.Mapping;
using Rewired.HID;
using Rewired.Utils;
using Rewired.Platforms;
using Rewired.Internal;

internal abstract partial class HidJoystickBase : IDisposable, IUpdateLoopHandler, IJoystick
{
#region HID joystick
/// <summary>
/// Inactive once disposed or when the device reports no elements.
/// </summary>
public virtual bool IsActive { 
		get {
			return !isDisposed && device != null && device.HasElements;
		}
	}
/// <summary>
/// Every identity field must match; location is checked last and only on request, so a device
/// re-enumerated at a new port can still count as the same one.
/// </summary>
public virtual bool IsSameDevice(HidJoystickBase other, bool compareLocation) {
		if (other == null) {
			return false;
		}
		if (DeviceCategory != other.DeviceCategory) {
			return false;
		}
		if (SerialNumber != other.SerialNumber) {
			return false;
		}
		if (ProductName != other.ProductName) {
			return false;
		}
		if (ManufacturerName != other.ManufacturerName) {
			return false;
		}
		if (UsagePage != other.UsagePage) {
			return false;
		}
		if (Usage != other.Usage) {
			return false;
		}
		if (VersionNumber != other.VersionNumber) {
			return false;
		}
		if (VendorId != other.VendorId) {
			return false;
		}
		if (ProductId != other.ProductId) {
			return false;
		}
		if (LogicalIndex != other.LogicalIndex) {
			return false;
		}
		if (compareLocation && LocationId != other.LocationId) {
			return false;
		}
		return true;
	}
public int InstanceId { 
		get {
			return instanceId;
		}
	}
/// <summary>
/// Joins platform, source name, product name and the two ids before formatting, so identical models
/// share one identifier.
/// </summary>
public string HardwareIdentifier { 
		get {
			return Rewired.Utils.InputTools.FormatHardwareIdentifierString(string.Format("{0}{1}{2}{3}{4}", new object[] { ((Rewired.Platform)Rewired.ReInput.currentPlatform).ToString(), InputSourceName, ProductName, VendorId, ProductId }));
		}
	}
public Rewired.HID.DeviceConnectionType ConnectionType { 
		get {
			return device.ConnectionType;
		}
	}
public string ProductName { 
		get {
			return device.Product;
		}
	}
public string ManufacturerName { 
		get {
			return device.Manufacturer;
		}
	}
public int VendorId { 
		get {
			return device.VendorId;
		}
	}
public int ProductId { 
		get {
			return device.ProductId;
		}
	}
public System.Guid InstanceGuid { 
		get {
			return device.DeviceGuid;
		}
	}
public Rewired.Controller.Extension ControllerExtension { 
		get {
			return device.ControllerExtension;
		}
	}
public string SerialNumber { 
		get {
			return device.SerialNumber;
		}
	}
public long VersionNumber { 
		get {
			return device.VersionNumber;
		}
	}
public long LocationId { 
		get {
			return device.LocationId;
		}
	}
public int LogicalIndex { 
		get {
			return device.LogicalIndex;
		}
	}
public virtual void Update() {
		Update(Rewired.ReInput.currentUpdateLoop);
	}
public virtual void Update(Rewired.UpdateLoopType updateLoop) {
		device.Update(updateLoop);
	}
public virtual void ClearWasTrueThisFrame() {
		device.ClearWasTrueThisFrame();
	}
public virtual void Start() {
		device.Start();
	}
public virtual void Stop() {
		device.Stop();
	}
~HidJoystickBase() {
		Dispose(false);
	}
public void Dispose() {
		Dispose(true);
		System.GC.SuppressFinalize(this);
	}
void System.IDisposable.Dispose() {
		Dispose();
	}
/// <summary>
/// Idempotent: only the first call disposes the device. The finalizer path passes false and leaves
/// the device alone, since it may already have been collected.
/// </summary>
protected virtual void Dispose(bool disposing) {
		if (isDisposed) {
			return;
		}
		if (disposing && device != null) {
			device.Dispose();
		}
		isDisposed = true;
	}
/// <summary>
/// The constructor rethrows on a null device; it calls Dispose first so the finalizer is suppressed
/// and no half-built instance is finalized later.
/// </summary>
protected HidJoystickBase(HidDevice hidDevice) {
		try {
			device = hidDevice;
			if (device == null) {
				throw new System.ArgumentNullException();
			}
		} catch {
			Logger.LogWarning("Error creating HID joystick!");
			Dispose();
			throw;
		}
		instanceId = GetNextInstanceId();
	}
/// <summary>
/// Hands out the current value, then advances; past int.MaxValue it wraps to 0 instead of
/// overflowing, so ids stay non-negative but can repeat after wrap-around.
/// </summary>
private static int GetNextInstanceId() {
		int id = nextInstanceId;
		if (nextInstanceId >= int.MaxValue) {
			nextInstanceId = 0;
		} else {
			nextInstanceId++;
		}
		return id;
	}
/// <summary>
/// Orders by location first, then by logical index, so several logical devices on one physical
/// location sort by logical index. Any null argument throws.
/// </summary>
public static int CompareDevices(HidJoystickBase left, HidJoystickBase right) {
		if (left.LocationId > right.LocationId) {
			return 1;
		}
		if (left.LocationId < right.LocationId) {
			return -1;
		}
		if (left.LogicalIndex > right.LogicalIndex) {
			return 1;
		}
		if (left.LogicalIndex < right.LogicalIndex) {
			return -1;
		}
		return 0;
	}
#endregion
#region Joystick slots
protected HidDevice device;
private bool isDisposed;
private int instanceId;
private static int nextInstanceId;

/// <summary>
/// Off for the element/stick layout of XboxHidJoystick, On for a custom driver.
/// </summary>
public abstract SimpleToggle DeviceCategory { get; }
public abstract InputSource InputSourceType { get; }
public abstract int ButtonCount { get; }
public abstract int AxisCount { get; }
public abstract int HatCount { get; }
public abstract bool HasVibrationMotors { get; }
public abstract int VibrationMotorCount { get; }
/// <summary>
/// Whether the button at the index is pressure-sensitive.
/// </summary>
public abstract bool IsButtonPressureSensitive(int index);
public abstract void RegisterHandler(IJoystickElementHandler handler);
/// <summary>
/// Reads every element once; joysticks that only report through events leave it empty.
/// </summary>
public virtual void Poll() {
	}
public abstract void SetForce(int motorIndex, float value, bool autoUpdate);
/// <summary>
/// Stops vibration.
/// </summary>
public abstract void StopVibration();
public ushort UsagePage { 
		get {
			return device.PrimaryUsagePage;
		}
	}
public ushort Usage { 
		get {
			return device.PrimaryUsage;
		}
	}
public InputSource InputSourceName { 
		get {
			return InputSourceType;
		}
	}
#endregion
}
