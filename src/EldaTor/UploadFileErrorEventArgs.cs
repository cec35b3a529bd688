using System;
using AlroVo;

namespace EldaTor
{
  /// <summary>
  /// Argument for events raised when a file upload to a device fails.
  /// </summary>
  public class UploadFileErrorEventArgs : EventArgs
  {
    /// <summary>
    /// Fields are set only by the constructor, so an instance never changes after it is raised with
    /// an event.
    /// </summary>
    private Device _device = null;
    public Device Device { get { return _device; } }

    private string _file = String.Empty;
    public string File { get { return _file; } }

    private string _errorMessage = String.Empty;
    public string ErrorMessage { get { return _errorMessage; } }

    /// <summary>
    /// Arguments are stored as given; null is not checked.
    /// </summary>
    public UploadFileErrorEventArgs( Device device, string file, string errorMessage )
    {
      _device = device;
      _file = file;
      _errorMessage = errorMessage;
    }
  }
}
