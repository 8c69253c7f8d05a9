/*
 * Checks that EventBus counts each AddListener call: one dispatch runs the listener once, a second
 * add makes the next dispatch run it twice (1 + 2 = 3), and two removals stop it.
 */
using Quadavik.Shooter.Event;
using Xunit;

public class EventBusTests
{
    [Fact]
    public void ListenerRunsOncePerDispatchTwiceWhenAddedTwiceAndNotAfterRemoval()
    {
        int calls = 0;
        System.Action listener = () => calls++;

        EventBus.AddListener(listener, "test.bus");
        EventBus.Dispatch("test.bus");
        EventBus.Dispatch("other.action");
        Assert.Equal(1, calls);

        EventBus.AddListener(listener, "test.bus");
        EventBus.Dispatch("test.bus");
        Assert.Equal(3, calls);

        EventBus.RemoveListener(listener, "test.bus");
        EventBus.RemoveListener(listener, "test.bus");
        EventBus.Dispatch("test.bus");
        Assert.Equal(3, calls);
    }
}
