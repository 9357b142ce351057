using System;

/// <summary>Fills a user stream's buffer and returns the bytes written.</summary>
public delegate int ReadCallback(int handle, IntPtr buffer, int length, IntPtr user);
