/*
 * Checks SortKey's ordering and copying. Its natural order compares index, then startTime, while
 * an instance used as the comparer sorts the opposite way. Clone gives a separate object with the
 * same field values.
 */
using System.Collections.Generic;
using Xunit;

public class SortKeyTests
{
    private static SortKey Key(int index, double startTime)
    {
        SortKey k = new SortKey();
        k.index = index;
        k.startTime = startTime;
        return k;
    }

    [Fact]
    public void SortsByIndexThenStartTimeAndComparerReverses()
    {
        SortKey a = Key(1, 500), b = Key(2, 0), c = Key(1, 100);
        List<SortKey> list = new List<SortKey> { a, b, c };

        list.Sort();
        // c and a share index 1 and c starts earlier, so the order is c, a, b. The comparer then
        // reverses this to b, a, c.
        Assert.Equal(new[] { c, a, b }, list);

        list.Sort(new SortKey());
        Assert.Equal(new[] { b, a, c }, list);
    }

    [Fact]
    public void CloneCopiesEveryField()
    {
        SortKey k = Key(3, 10);
        k.endTime = 20; k.offset = 5; k.enabled = false; k.scale = 2;

        SortKey copy = k.Clone();

        Assert.NotSame(k, copy);
        Assert.Equal(new object[] { 3, 10d, 20d, 5d, false, 2d },
            new object[] { copy.index, copy.startTime, copy.endTime, copy.offset, copy.enabled, copy.scale });
    }
}
