/*
 * Drives UI controls without a window. Frame moves DisplayInfo.Time and FrameCount on, feeds the
 * cursor to InputManager, runs queued scheduler work and draws the container so it picks its
 * hovered sprite. Click then presses and releases a button at that position. Time is set to 1000
 * as each test starts and back to 0 afterwards, and the scheduler is built once and then reused.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using osu_common;
using Xunit;
using Color = Microsoft.Xna.Framework.Graphics.Color;

public class ControlsTests : IDisposable
{
    public void Dispose() => DisplayInfo.Time = 0;

    /// <summary>One frame with the cursor at <paramref name="mouse"/>: the container finds its hovered sprite and draws.</summary>
    internal static void Frame(SpriteContainer container, Vector2 mouse)
    {
        // Each frame moves time on by 500 ms and counts one more frame, so time-based state sees a
        // fresh frame.
        DisplayInfo.Time += 500;
        DisplayInfo.FrameCount++;
        // InputManager.Update runs before SetMouse, so the new position becomes this frame's input
        // that the draw below uses for hovering.
        InputManager.Update();
        InputManager.SetMouse(mouse, false, false, true, true);
        DisplayInfo.Scheduler.Update();
        container.Draw();
    }

    /// <summary>A click (left or right) at the cursor, after a frame drew.</summary>
    internal static void Click(bool right = false)
    {
        InputManager.Update();
        Vector2 mouse = InputState.MousePosition;
        // The press is left when right is false and right otherwise; the release at the same spot
        // completes the click.
        InputManager.SetMouse(mouse, !right, right, true, true);
        InputManager.SetMouse(mouse, false, false, true, true);
    }

    internal static Vector2 Centre(Sprite sprite)
    {
        RectangleF area = sprite.GetScreenRectangle();
        return new Vector2(area.X + area.Width / 2, area.Y + area.Height / 2);
    }

    public ControlsTests()
    {
        DisplayInfo.Time = 1000;
        // The scheduler is static and may already exist from another test; one built on a new
        // Control is made only if none does.
        DisplayInfo.Scheduler = DisplayInfo.Scheduler ?? new MainThreadDispatcher(new ThreadDispatcher(new Control()));
    }

    [Fact]
    public void ButtonPressTellsItsListenersAndLongCaptionsAreCut()
    {
        SpriteContainer container = new SpriteContainer(true);
        // The caption is too long to fit, so the label shows its first 13 characters plus a
        // string-table suffix.
        LabeledButton button = new LabeledButton("A caption too long", null, new Vector2(200, 200), 0.9f, false, false, new Transformation(Color.Gray, Color.White, 0, 100));
        container.Add(button.children);
        List<object> senders = new List<object>();
        button.AddClickHandler((sender, e) => senders.Add(sender));

        Frame(container, Centre(button.Button));
        Click();

        // The listener receives the LabeledButton itself as sender, not its sprite.
        Assert.Equal(new object[] { button }, senders);
        Assert.Equal("A caption too" + StringTable.Get(-1423566451), button.Label.GetText());
    }

    [Fact]
    public void LeftClicksCycleForwardThroughTheModsAndRightClicksBack()
    {
        SpriteContainer container = new SpriteContainer(true);
        ModSelector selector = new ModSelector(Vector2.Zero, Mods.Easy, Mods.HardRock, Mods.DoubleTime);
        container.Add(selector.buttons);
        List<Mods> seen = new List<Mods>();
        selector.Toggle += (sender, e) => seen.Add(selector.selectedMod);

        // Four left clicks step through Easy, HardRock, DoubleTime and then None; two right clicks
        // then step back to DoubleTime and HardRock.
        foreach (bool right in new[] { false, false, false, false, true, true })
        {
            Frame(container, Centre(selector.buttons[0]));
            Click(right);
        }

        Assert.Equal(new[] { Mods.Easy, Mods.HardRock, Mods.DoubleTime, Mods.None, Mods.DoubleTime, Mods.HardRock }, seen.ToArray());
        Frame(container, Vector2.Zero);
        // With the cursor moved away, the selected HardRock button stays at scale 1.2.
        Assert.Equal(1.2f, selector.buttons.Find(s => s.ID == (int)Mods.HardRock).Scale);
    }

    [Fact]
    public void AClickOutsideClosesTheListOfADropdownWithoutAHost()
    {
        // With no host the owner adds the sprites itself.
        SpriteContainer container = new SpriteContainer(true);
        DropdownControl dropdown = new DropdownControl(null, "pick", new Vector2(10, 10));
        dropdown.AddItem("one", 1);
        container.Add(dropdown.sprites);

        Frame(container, Centre(dropdown.header));
        Click();
        Assert.True(dropdown.IsOpen());
        // The point (700, 500) lies away from the dropdown at (10, 10), so the click there is
        // outside it.
        Frame(container, new Vector2(700, 500));
        Click();
        Assert.False(dropdown.IsOpen());
    }
}
