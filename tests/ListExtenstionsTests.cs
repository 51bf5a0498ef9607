using System.Collections.Generic;
using Xunit;

public class ListExtenstionsTests {
    [Fact]
    public void AddMultipleAppendsInOrderKeepingDuplicates() {
        var list = new List<int> { 1 };
        list.AddMultiple(2, 2, 3);
        Assert.Equal(new[] { 1, 2, 2, 3 }, list);
    }
}
