using SharedCore.Models.Parameters;
using System;

namespace DBWedgeLib.Models
{
  /// <summary>
  /// A paired device plus the activity counters that PublishMessage updates.
  /// </summary>
  public class DBWedgeDevice : DeviceParameters
  {
    public bool IsPaused { get; set; }

    public DateTime? LastReceived { get; set; }

    public int TotalReceived { get; set; }

    public bool? Encrypted { get; set; }

    public DBWedgeDevice()
    {
    }

    /// <summary>
    /// Copies only id, display name and password; the activity fields keep their defaults.
    /// </summary>
    public DBWedgeDevice(DeviceParameters device)
    {
      if (device == null)
      {
        throw new ArgumentNullException(nameof(device));
      }

      DeviceId = device.DeviceId;
      DisplayName = device.DisplayName;
      Password = device.Password;
    }
  }
}
