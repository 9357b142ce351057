/// <summary>One of the objects a simulator lists in BaseSimulator.GetObjects.</summary>
public class ListItem
{
}
