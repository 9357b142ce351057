using System;

/// <summary>A DSP: sees, and may change, each block of data that flows through a channel.</summary>
public delegate void StreamProcedure(int handle, int channel, IntPtr buffer, int length, IntPtr user);
