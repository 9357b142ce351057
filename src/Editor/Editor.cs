using System.Collections.Generic;
using System.IO;
using osu.Audio;
using osu.GameplayElements.Events;
using HitObject = osu_common.HitObject;
using Un4seen.Bass;
using Keys = Microsoft.Xna.Framework.Input.Keys;

/// <summary>
/// The Edit mode's screen: the current beatmap with its storyboard, the undo history of the changes made to them,
/// and the design panel that lists the storyboard's layers. Its track plays from the start; the objects show and
/// their hit sounds play as the clock passes them. Ctrl+Z undoes, Ctrl+Y redoes.
/// </summary>
internal sealed partial class Editor : ScreenBase
{
    internal static Editor Instance;

    internal readonly BeatmapSet Beatmap;
    internal readonly StoryboardEvents Events;
    internal readonly ViewContext Context;
    internal readonly UndoHistory History;
    internal readonly EditorDesign Design;

    /// <summary>The objects whose hit sounds play: the manager's in the cursor mode, else the file's.</summary>
    private List<HitObject> objects = new List<HitObject>();
    private readonly SampleSet sampleSet = SampleSet.Normal;
    private int lastTime;

    /// <summary>The storyboard's shown layers, back to front, on the audio clock.</summary>
    private readonly SpriteContainer storyboard = new SpriteContainer(false) { AudioClock = true, KeepTransformations = true };

    internal Editor(ScreenContext context) : base(context)
    {
        Instance = this;
        Beatmap = AppState.GetCurrentBeatmap();
        Events = Beatmap == null ? new StoryboardEvents() : StoryboardEvents.Read(Beatmap.Filename);
        Context = new ViewContext(this);
        History = new UndoHistory(Context);
        Design = new EditorDesign(this);
        Events.ApplyTriggers();
        if (Beatmap == null)
            return;
        BeatmapData data = Beatmap.GetData();
        objects = data.GetHitObjects();
        lastTime = GameClock.CurrentTime;
        if (Beatmap.PlayMode == osu_common.PlayModes.Osu)
        {
            HitObjectManager = new DefaultItemSettings();
            HitObjectManager.Load(Beatmap, osu_common.Mods.None);
            objects = HitObjectManager.HitObjects;
        }
        StringTools.TryParseEnum(data.GetField("SampleSet", "Normal"), out sampleSet);
        string audio = Path.Combine(Beatmap.ContainingFolder, data.GetField("AudioFilename", string.Empty));
        if (File.Exists(audio))
        {
            GameClock.CurrentTrack = new AudioTrack(audio);
            Bass.BASS_ChannelPlay(GameClock.CurrentTrack.GetStream(), true);
        }
    }


    /// <summary>After a change: with <paramref name="refresh"/> the layer list is built anew.</summary>
    internal void MarkChanged(bool refresh)
    {
        if (refresh)
            Design.Panel.needsRebuild = true;
    }


    public override void Update()
    {
        // The hit sounds of the objects the clock passed since the last frame.
        int now = GameClock.CurrentTime;
        foreach (HitObject h in objects)
            if (h.StartTime > lastTime && h.StartTime <= now)
                GameClock.PlayHitSound(new SampleInfo(HitSoundSet.Normal | (HitSoundSet)h.HitSound, sampleSet, GameClock.SampleVolume, 0, SampleSet.None), 0, true);
        lastTime = now;
        Design.Panel.RefreshLayout();
        if (HitObjectManager != null)
            UpdateCompose();
    }

    public override void Draw()
    {
        // The storyboard's shown layers go behind the objects: the base draws the container of the field.
        storyboard.Clear(false);
        for (int i = 0; i < Events.EventsByLayer.Length; i++)
            if (Events.LayerVisible[i])
                storyboard.Add(Events.EventsByLayer[i].ConvertAll(frame => frame.Sprite));
        base.Draw();
        HitObjectManager?.ObjectLayer.Draw();
        Design.Panel.Draw();
    }

    /// <summary>Ctrl+Z undoes the last step, Ctrl+Y redoes it, the compose tab takes its keys; true when the key was one of them.</summary>
    internal bool HandleKey(Keys key)
    {
        if (!InputState.ControlPressed || (key != Keys.Z && key != Keys.Y))
            return HitObjectManager != null && HandleComposeKey(key);
        if (key == Keys.Z)
            History.Undo();
        else
            History.Redo();
        return true;
    }

    protected override void Dispose(bool disposing)
    {
        if (Instance == this)
            Instance = null;
        AudioEngine.ClearSampleCallbacks();
        Design.Panel.Dispose();
        HitObjectManager?.ObjectLayer.Dispose();
        GameClock.Reset();
    }
}
