/*
 * A delegate that takes a Windows Forms message by reference, so a handler can change it.
 */
using System.Windows.Forms;

public delegate void MessageHandler(ref Message m);
