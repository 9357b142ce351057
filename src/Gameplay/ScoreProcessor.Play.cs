using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;
using osu_common;

/// <summary>The key mode's objects in play: notes and holds in the stage's columns, falling to the hit line.</summary>
internal sealed partial class ScoreProcessor
{
    private KeyCountCalculator stage;

    /// <summary>Where the hit line is, in units from the top.</summary>
    internal double HitPosition = 400;
    internal double DifficultyMultiplier = 1;
    /// <summary>Units a note falls per ms.</summary>
    internal double FallSpeed = 0.5;
    /// <summary>The widest window, beyond which a note is missed; the perfect window.</summary>
    internal int HitWindowMiss, HitWindowPerfect = 16;
    internal int HitWindowGood, HitWindowOk;

    internal override KeyCountCalculator Stage => stage;

    internal override HitObject MakeObject(HitObject line) => line.IsType(HitObject.Hold) ? new HoldNote(line) : line;

    internal override void SetHitWindows(double difficulty)
    {
        HitWindow300 = (int)(64 - 3 * difficulty);
        HitWindowGood = (int)(97 - 3 * difficulty);
        HitWindow100 = HitWindowGood;
        HitWindowOk = (int)(127 - 3 * difficulty);
        HitWindow50 = (int)(151 - 3 * difficulty);
        HitWindowMiss = (int)(188 - 3 * difficulty);
    }

    /// <summary>Makes the stage and the notes' sprites in their columns.</summary>
    internal void LoadStage()
    {
        int keys = KeyCountCalculator.GetKeyCount(Beatmap, ActiveMods);
        stage = KeyCountCalculator.Create(keys, (ActiveMods & osu_common.Mods.KeyCoop) > 0);
        foreach (HitObject h in HitObjects)
        {
            Sprite note = new Sprite(TextureLoader.Load("mania-note", TextureKind.Skin, null), Anchor.TopLeft, Origins.BottomLeft, Alignment.Default,
                new Vector2(stage.GetLeft() + h.Column * KeyCountCalculator.ColumnWidth, 0), 0.5f, true, h is HoldNote ? Color.Yellow : Color.White) { Alpha = 0 };
            note.VectorScale = new Vector2(KeyCountCalculator.ColumnWidth / note.GetSize().X, 12 / note.GetSize().Y);
            h.Sprites.Add(note);
            ObjectLayer.Add(note);
        }
    }

    internal override void UpdateObjects(int time)
    {
        foreach (HitObject h in HitObjects)
        {
            if (h.Sprites.Count == 0)
                continue;
            Sprite note = h.Sprites[0];
            note.Position.Y = (float)(HitPosition - (h.StartTime - time) * FallSpeed);
            note.Alpha = !h.IsHit && note.Position.Y > -50 ? 1 : 0;
        }
    }
}

/// <summary>A key-mode note held from its start to its end.</summary>
internal sealed class HoldNote : HitObject
{
    /// <summary>The judgement of its press, kept until its end is judged.</summary>
    internal HitResult HeadResult;

    internal HoldNote(HitObject line) : base(line)
    {
    }
}
