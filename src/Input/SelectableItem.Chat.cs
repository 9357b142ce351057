using System.Collections.Generic;

/// <summary>The text box under the names the chat calls.</summary>
internal partial class SelectableItem
{
}
