using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using osu_common;
using Xunit;

public class SliderTests : System.IDisposable
{
    private readonly string folder = BeatmapFiles.NewFolder();

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>The cursor-mode manager loaded with the objects given: 500 ms beats, slider velocity 1.4, tick rate 2.</summary>
    private ItemSettings Load(params string[] objects)
    {
        string path = Path.Combine(folder, "map.txt");
        File.WriteAllText(path, "file format v14\n\n[General]\nMode: 0\n\n[Difficulty]\nCircleSize:4\nOverallDifficulty:5\nSliderMultiplier:1.4\nSliderTickRate:2\n\n"
            + "[TimingPoints]\n0,500,4,1,0,100,1,0\n\n[HitObjects]\n" + string.Join("\n", objects) + "\n");
        ItemSettings items = new StandardItemSettings(true);
        items.Load(new BeatmapSet(path), Mods.None);
        return items;
    }

    [Fact]
    public void CurvesFollowTheirKindAndTheGivenLength()
    {
        ItemSettings items = Load("0,0,1000,2,0,L|200:0,2,140", "0,100,3000,2,0,P|50:150|100:100,1,157.08", "0,200,5000,2,0,B|50:250|100:200|100:200|200:200,1,200");
        Slider[] sliders = items.HitObjects.OfType<Slider>().ToArray();

        // The line is cut to its length; 750 ms into its 500 ms spans it runs back through the middle.
        Assert.Equal(new Vector2(140, 0), sliders[0].EndPosition());
        Assert.Equal(70, sliders[0].GetPositionAtTime(1750).X, 1);
        // The arc passes its middle point on the circle through the three points.
        Assert.Equal(CurveType.PerfectCurve, sliders[1].ComputedCurveKind);
        Assert.Equal(new Vector2(50, 150), sliders[1].GetPositionAtDistance(78.54f), new VectorNear());
        Assert.Equal(100, sliders[1].EndPosition().X, 0);
        // A doubled point ends one Bezier segment: the last one is straight.
        Assert.InRange(sliders[2].GetPositionAtDistance(57).Y, 220f, 226f);
        Assert.Equal(200, sliders[2].GetPositionAtDistance(150).Y, 1);
        Assert.Equal(200, sliders[2].EndPosition().Y, 1);
    }

    [Fact]
    public void TicksRepeatsAndTheEndKeepTheirTimes()
    {
        // 280 units at 280 units a second: two spans of 1000 ms, ticks every 70 units (250 ms).
        Slider slider = Load("0,0,1000,2,0,L|300:0,2,280").HitObjects.OfType<Slider>().Single();

        Assert.Equal(new[] { 1250, 1500, 1750, 2000, 2250, 2500, 2750, 2964 }, slider.TickTimes);
        Assert.Equal(new[] { 2000 }, slider.RepeatStartTimes);
        Assert.Equal(3000, slider.EndTime);
        Assert.Equal(new[] { 2000, 3000 }, slider.Repeats.Select(r => r.StartTime));
    }

    [Theory]
    [InlineData(true, 8, 1024)]
    [InlineData(true, 4, 512)]
    [InlineData(false, 1, 256)]
    [InlineData(false, 0, -131072)]
    public void TheEndResultIsTheShareOfHeadAndTicksHit(bool head, int ticks, int expected)
    {
        GameContext2.CurrentScore = null;
        Slider slider = Load("0,0,1000,2,0,L|300:0,2,280").HitObjects.OfType<Slider>().Single();
        slider.Head.Result = head ? HitResult.Hit300 : HitResult.Miss;
        slider.HitTicks = ticks;

        Assert.Equal((HitResult)expected, slider.GetHitResult());
        Assert.True(slider.IsHit);
    }

    [Fact]
    public void FollowingJudgesOneEntryAFrameInItsOwnKind()
    {
        Slider slider = Load("0,0,1000,2,0,L|300:0,2,280").HitObjects.OfType<Slider>().Single();
        InputState.ButtonHeld = true;
        InputState.CurrentButtons = InputState.HeldButtons = System.Windows.Forms.MouseButtons.Left;
        InputManager.LeftPressed = true;
        int start = GameClock.CurrentTime;
        try
        {
            GameClock.CurrentTime = 1000;
            Assert.Equal(HitResult.None, slider.CheckHit(DisplayInfo.Playfield.ToScreen(Vector2.Zero)));
            Assert.True(slider.IsSnaking);
            GameClock.CurrentTime = 1260;
            Assert.Equal(HitResult.SliderTick, slider.CheckHit(DisplayInfo.Playfield.ToScreen(new Vector2(73, 0))));
            // Three entries passed at once (1500, 1750, 2000): one is judged, the tick at 1500, as a tick.
            GameClock.CurrentTime = 2010;
            Assert.Equal(HitResult.SliderTick, slider.CheckHit(DisplayInfo.Playfield.ToScreen(new Vector2(277, 0))));
            // Away from the ball the next entry (1750) is missed, which breaks the combo.
            Assert.Equal(HitResult.Break, slider.CheckHit(DisplayInfo.Playfield.ToScreen(new Vector2(0, 300))));
            Assert.Equal(2, slider.HitTicks);
        }
        finally
        {
            GameClock.CurrentTime = start;
            InputState.ButtonHeld = false;
            InputManager.LeftPressed = false;
        }
    }

    [Fact]
    public void ASliderInA60BpmSectionTakesItsOwnBeat()
    {
        // 140 units at 140 units a beat: one beat of the 1000 ms section, before the 500 ms one.
        string path = Path.Combine(folder, "map.txt");
        File.WriteAllText(path, "file format v14\n\n[General]\nMode: 0\n\n[Difficulty]\nSliderMultiplier:1.4\n\n[TimingPoints]\n0,1000,4,1,0,100,1,0\n3000,500,4,1,0,100,1,0\n\n"
            + "[HitObjects]\n0,0,1000,2,0,L|200:0,1,140\n");
        ItemSettings items = new StandardItemSettings(true);
        items.Load(new BeatmapSet(path), Mods.None);

        Assert.Equal(2000, items.HitObjects.OfType<Slider>().Single().EndTime);
        Assert.Equal(2000, new BeatmapSet(path).GetData().GetHitObjects().Single().EndTime);
    }

    private sealed class VectorNear : System.Collections.Generic.IEqualityComparer<Vector2>
    {
        public bool Equals(Vector2 a, Vector2 b) => Vector2.Distance(a, b) < 1;
        public int GetHashCode(Vector2 v) => 0;
    }
}
