using System.Threading;
using System.Windows;
using BulletinBoard;
using Xunit;

/// <summary>
/// The pointer velocity that decides whether a board swipe switches boards (BoardSwipeAnimation).
/// </summary>
public class InputTests
{
    [Fact]
    public void VelocityIsTheRecentDisplacementPerSecond()
    {
        var velocity = new PointsVelocity(20);
        velocity.Push(new Point(0, 0));
        velocity.Push(new Point(10, 0));
        // These two steps end after the interval has begun, the first does not.
        Thread.Sleep(300);
        velocity.Push(new Point(40, 5));
        velocity.Push(new Point(100, 5));

        Vector v = velocity.GetVelocity(200);

        Assert.Equal(450, v.X, 6);
        Assert.Equal(25, v.Y, 6);
    }
}
