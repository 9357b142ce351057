using System;
using Microsoft.Xna.Framework;
using osu.Graphics.Sprites;
using osu.Input;
using Xunit;
using Color = Microsoft.Xna.Framework.Graphics.Color;

// The framework's state is static (clock, input, host): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FrameworkTests : IDisposable
{
    // The host's test waits for the clock to pass 200 from its start: leave it at 0.
    public void Dispose() => DisplayInfo.Time = 0;

    private static Sprite Box(Vector2 position, float depth) =>
        new Sprite(new Texture("box", 32, 32), Anchor.TopLeft, Origins.TopLeft, Alignment.Default, position, depth, true, Color.White) { HandleInput = true };

    private static void NextFrame(SpriteContainer container)
    {
        DisplayInfo.FrameCount++;
        InputManager.Update();
        container.Draw();
    }

    [Fact]
    public void TransformationEasesWithTheClockAndLoops()
    {
        DisplayInfo.Time = 1000;
        Sprite sprite = Box(Vector2.Zero, 0);
        sprite.FadeTo(0, 100, EasingType.Out);
        sprite.Transformations.Add(new Transformation(AnimationType.Rotation, 0, 1, 1000, 1100) { Loop = true });

        DisplayInfo.Time = 1050;
        sprite.Update();
        Assert.Equal(0.25f, sprite.Alpha, 3);

        DisplayInfo.Time = 1125;
        sprite.Update();
        Assert.Equal(0f, sprite.Alpha);
        Assert.Equal(0.25f, sprite.Rotation, 3);
        Assert.Single(sprite.Transformations);
    }

    [Fact]
    public void ContainerKeepsDepthOrderAndDropsFinishedSprites()
    {
        DisplayInfo.Time = 0;
        SpriteContainer container = new SpriteContainer(true);
        Sprite back = Box(Vector2.Zero, 0.1f), middle = Box(Vector2.Zero, 0.5f), front = Box(Vector2.Zero, 0.9f);
        container.Add(middle);
        container.Add(front);
        container.Add(back);
        Assert.Equal(new Drawable2[] { back, middle, front }, container.SpriteList);

        middle.AlwaysDraw = false;
        middle.FadeOut(100, EasingType.None, 0);
        NextFrame(container);
        Assert.Contains(middle, container.SpriteList);
        DisplayInfo.Time = 100;
        NextFrame(container);
        Assert.Equal(new Drawable2[] { back, front }, container.SpriteList);

        // One that is not AlwaysDraw shows from its first transformation's start, also once that one has ended.
        Sprite later = Box(Vector2.Zero, 0.3f);
        later.AlwaysDraw = false;
        later.Transformations.Add(new Transformation(AnimationType.Fade, 0.5f, 1, 200, 300));
        later.Transformations.Add(new Transformation(AnimationType.Scale, 1, 2, 400, 500));
        container.Add(later);
        NextFrame(container);
        Assert.False(later.Draw());
        DisplayInfo.Time = 350;
        NextFrame(container);
        Assert.True(later.Draw());
    }

    [Fact]
    public void HoverAndClickFollowTheMouse()
    {
        DisplayInfo.Time = 0;
        SpriteContainer container = new SpriteContainer(true);
        Sprite under = Box(new Vector2(100, 100), 0.1f), over = Box(new Vector2(110, 100), 0.5f);
        container.Add(under);
        container.Add(over);
        int hovers = 0, clicks = 0, underClicks = 0;
        over.AddHoverHandler((s, e) => hovers++);
        over.AddClickHandler((s, e) => clicks++);
        under.AddClickHandler((s, e) => underClicks++);

        // 800x600: 1.25 pixels a unit, a 32-pixel texture is 25 pixels wide. (140,130) lies on both: the front one wins.
        InputManager.SetMouse(new Vector2(140, 130), false, false, true, true);
        NextFrame(container);
        Assert.Equal(1, hovers);
        Assert.Same(over, container.HoveredSprite);

        InputManager.Update();
        InputManager.SetMouse(new Vector2(140, 130), true, false, true, true);
        InputManager.SetMouse(new Vector2(140, 130), false, false, true, true);
        Assert.Equal(1, clicks);
        Assert.Equal(0, underClicks);

        // A handler of the OnClick layer that handles the click keeps it from the sprites.
        InputHandler2 handler = (s, e) => true;
        InputManager.Register(InputLayer.OnClick, handler, InputTargetPriority.Highest, InputFlags.Once);
        InputManager.SetMouse(new Vector2(140, 130), true, false, true, true);
        InputManager.SetMouse(new Vector2(140, 130), false, false, true, true);
        Assert.Equal(1, clicks);

        // Away from both sprites nothing is hovered and the hover ends.
        InputManager.SetMouse(new Vector2(400, 400), false, false, true, true);
        NextFrame(container);
        Assert.Null(container.HoveredSprite);
        Assert.False(over.IsHovered());

        // Before its first transformation starts, one that is not AlwaysDraw takes no input: the one under it does.
        over.AlwaysDraw = false;
        over.Transformations.Add(new Transformation(AnimationType.MovementX, 110, 120, 100, 200));
        InputManager.SetMouse(new Vector2(140, 130), false, false, true, true);
        NextFrame(container);
        Assert.Same(under, container.HoveredSprite);
    }
}
