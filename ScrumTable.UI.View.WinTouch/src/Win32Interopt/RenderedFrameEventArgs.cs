/*
 * Carries an unmanaged frame buffer pointer, its size, and the frame width and height to event
 * handlers.
 */
using System;

namespace ScrumTable.UI.View.WinTouch.Win32Interopt
{
  public class RenderedFrameEventArgs : EventArgs
  {
    public IntPtr Buffer { get; private set; }

    public int BufferSize { get; private set; }

    public int Width { get; private set; }

    public int Height { get; private set; }

    #region Construction

    /// <summary>
    /// Values are stored as given, and only code in this assembly can create instances.
    /// </summary>
    internal RenderedFrameEventArgs(IntPtr pBuffer, int bufferSize, int width, int height)
    {
      Buffer = pBuffer;
      BufferSize = bufferSize;
      Width = width;
      Height = height;
    }

    #endregion
  }
}
