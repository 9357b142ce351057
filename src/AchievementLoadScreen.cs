/*
 * Shows an achievement unlock screen. It first makes sure the achievement's image is in a
 * per-achievement cache file, and downloads it if the file is absent. While the download is
 * pending it shows a spinner and loading text. Once the image is ready it builds a set of sprites
 * (rays, halo, ring, icon and texts) whose animations are all timed from the current display time.
 * UpdateLoadState and the download callback can both lead to ShowAchievement, which runs its body
 * only once. UpdateAnimation then adds particle bursts and beat pulses on top of the timeline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;
using osu_common.Helpers;

internal sealed class AchievementLoadScreen : GameScreen
{
    private readonly Achievement achievement;
    /// <summary>
    /// Besides holding the rays sprite, a non-null value marks that ShowAchievement has already
    /// built the scene.
    /// </summary>
    private Sprite rays;
    private Sprite halo;
    /// <summary>
    /// Display time of the last particle burst, used to keep bursts at least 60 ms apart.
    /// </summary>
    private int lastParticleTime;
    private TextSprite titleText;
    private TextSprite descriptionText;
    /// <summary>
    /// Stays null when the image was already cached; ImageReady treats null as ready.
    /// </summary>
    private FileDownload download;
    /// <summary>
    /// Collects the spinner and loading text so ShowAchievement can fade them out when the image
    /// arrives.
    /// </summary>
    private List<Drawable2> loadingSprites = new List<Drawable2>();

    /// <summary>
    /// A download starts only when the cache file is missing; otherwise the icon is read straight
    /// from disk in ShowAchievement.
    /// </summary>
    public AchievementLoadScreen(Achievement achievement) : base(string.Empty, true)
    {
        this.achievement = achievement;

        if (!File.Exists(CachePath()))
        {
            download = new FileDownload(CachePath(), achievement.GetImageUrl());
            download.SetFinishedCallback(OnDownloadFinished);
            download.Perform();
        }

        // Dims the screen with a translucent black background and lets it take input so a click
        // can close the screen.
        BackgroundSprite.InitialColour = new Color(0, 0, 0, 60);
        BackgroundSprite.HandleInput = true;
        BackgroundSprite.OnClick((sender, e) =>
        {
            // Clicks are ignored until the title exists and has fully faded in, so the unlock
            // animation cannot be skipped partway.
            if (titleText == null || titleText.Alpha < 1f)
                return;
            Close(false);
        });
    }

    private bool ImageReady()
    {
        // Ready when no download was started or the started one reports completion.
        return download == null || download.IsCompleted();
    }

    private void OnDownloadFinished(HttpRequest request, Exception error)
    {
        // The work is queued on DisplayInfo.Scheduler instead of being done inside the callback. A
        // failed download closes the screen. If the screen isn't loaded yet, nothing is shown
        // here, and UpdateLoadState shows the achievement later once ImageReady reports
        // completion.
        DisplayInfo.Scheduler.Add(() =>
        {
            if (error != null)
            {
                Close(false);
                return;
            }

            if (IsLoaded)
                ShowAchievement();
        }, false);
    }

    internal override void UpdateLoadState()
    {
        base.UpdateLoadState();

        // While the image is pending, only the loading sprites are added; the achievement itself
        // then comes from OnDownloadFinished.
        if (!ImageReady())
        {
            ShowLoading();
            return;
        }

        ShowAchievement();
    }

    private string CachePath()
    {
        // Combines the cache directory, a fixed prefix and the achievement key, giving each
        // achievement its own file. The constructor's existence check and the icon texture both
        // use this path.
        return Path.Combine(StoragePaths.GetCacheDirectory(), StringTable.Get(-1423576040) + achievement.GetKey());
    }

    private void ShowLoading()
    {
        Sprite spinner = ProgressLog.CreateSpinner(ColorPalette.GetAccent());
        spinner.Alpha = 0f;
        // Fades the spinner in over 500 ms from now; the loading text below uses the same fade.
        spinner.Transformations.Add(new Transformation(AnimationType.Fade, 0f, 1f, DisplayInfo.Time, DisplayInfo.Time + 500, EasingType.None));
        loadingSprites.Add(spinner);
        AddSprite(spinner);

        TextSprite loadingText = new TextSprite(Localization.GetString(OsuString.AchievementDialog_Loading), 14f, new Vector2(0f, 40f), 1f, true, Color.White)
        {
            Field = Anchor.Centre,
            Origin = Origins.TopCentre,
            Depth = 0.9f,
            AlwaysDraw = true,
            Alpha = 0f
        };
        loadingText.Transformations.Add(new Transformation(AnimationType.Fade, 0f, 1f, DisplayInfo.Time, DisplayInfo.Time + 500, EasingType.None));
        loadingSprites.Add(loadingText);
        AddSprite(loadingText);
    }

    private void ShowAchievement()
    {
        // Both UpdateLoadState and the download callback may call this, and rays is assigned
        // below, so a second call returns here.
        if (rays != null)
            return;

        BackgroundSprite.FlashColour(Color.White, 400);

        foreach (Drawable2 sprite in loadingSprites)
        {
            // Clearing AlwaysDraw before the 100 ms fade lets the loading sprites stop being drawn
            // once they are invisible.
            sprite.AlwaysDraw = false;
            sprite.FadeOut(100, EasingType.None, 0);
        }

        rays = new Sprite(TextureLoader.Load(StringTable.Get(-1423575966), TextureKind.All, null), Anchor.Centre, Origins.Centre, Alignment.Standard, Vector2.Zero)
        {
            InitialColour = new Color(0, 0, 0, 70),
            Depth = 0.05f,
            Scale = 2.5f,
            AlwaysDraw = true,
            Alpha = 0f
        };
        AddSprite(rays);

        halo = new Sprite(TextureLoader.Load(StringTable.Get(-1423575988), TextureKind.All, null), Anchor.Centre, Origins.Centre, Alignment.Standard, Vector2.Zero)
        {
            Depth = 0.2f,
            AlwaysDraw = true,
            Alpha = 0f
        };
        AddSprite(halo);

        Sprite ring = new Sprite(TextureLoader.Load(StringTable.Get(-1423575971), TextureKind.All, null), Anchor.Centre, Origins.Centre, Alignment.Standard, Vector2.Zero)
        {
            InitialColour = new Color(255, 255, 255, 128),
            Depth = 0.3f,
            AlwaysDraw = true,
            Alpha = 0f
        };
        AddSprite(ring);

        // The icon texture comes from the cached image file. OwnsTexture hands responsibility for
        // that texture to the sprite.
        Sprite icon = new Sprite(Texture.FromFile(CachePath(), null), Anchor.Centre, Origins.Centre, Alignment.Standard, Vector2.Zero)
        {
            OwnsTexture = true,
            Depth = 0.9f,
            AlwaysDraw = true,
            Alpha = 0f
        };
        AddSprite(icon);

        TextSprite unlockedText = new TextSprite(Localization.GetString(OsuString.AchievementDialog_Unlocked), 24f, new Vector2(0f, 70f), 1f, true, Color.White)
        {
            Field = Anchor.Centre,
            Origin = Origins.TopCentre,
            Depth = 0.9f,
            AlwaysDraw = true,
            Alpha = 0f
        };
        AddSprite(unlockedText);

        titleText = new TextSprite(achievement.GetName(), 12f, new Vector2(0f, 34f), 1f, true, Color.White);
        titleText.SetBold(true);
        titleText.Field = Anchor.Centre;
        titleText.Origin = Origins.TopCentre;
        titleText.Depth = 0.9f;
        titleText.AlwaysDraw = true;
        titleText.Alpha = 0f;
        AddSprite(titleText);

        descriptionText = new TextSprite(achievement.GetDescription(), 9f, new Vector2(0f, 47f), 1f, true, new Color(153, 238, 255))
        {
            TextBounds = new Vector2(140f, 0f),
            TextAlignment = ListAlignment.Centre,
            Field = Anchor.Centre,
            Origin = Origins.TopCentre,
            Depth = 0.9f,
            AlwaysDraw = true,
            Alpha = 0f
        };
        AddSprite(descriptionText);

        // Timeline relative to now (T): halo and ring fade in from T+200 to T+600; icon from T+600
        // to T+1400; shrink from T+1400 to T+1800; a 400 ms pause; settle from T+2200 to T+2700.
        // The title fades from T+2600 to T+3400 and the description from T+2800 to T+3600.
        int fadeInStart = DisplayInfo.Time + 200;
        int fadeInDuration = 400;
        int fadeInEnd = fadeInStart + fadeInDuration;
        int iconStart = fadeInEnd;
        int iconDuration = 800;
        int iconEnd = iconStart + iconDuration;
        int shrinkStart = iconEnd;
        int shrinkEnd = shrinkStart + 400;
        int settleStart = shrinkEnd + 400;
        int settleEnd = settleStart + 500;
        int textStart = settleEnd - 100;
        int textEnd = textStart + 800;
        int descriptionDelay = 200;

        GameClock.PlaySample(StringTable.Get(-1423575874), 100, TextureKind.GameAndSkin);

        Transformation fadeIn = new Transformation(AnimationType.Fade, 0f, 1f, fadeInStart, fadeInEnd, EasingType.None);
        // The elastic pop runs twice as long as the fade, from T+200 to T+1000.
        Transformation popIn = new Transformation(AnimationType.Scale, 0.8f, 1f, fadeInStart, fadeInEnd + fadeInDuration, EasingType.OutElastic);

        // Each sprite gets its own clone, so halo and ring never share a Transformation instance.
        halo.Transformations.Add(fadeIn.Clone());
        halo.Transformations.Add(popIn.Clone());

        ring.Transformations.Add(fadeIn.Clone());
        ring.Transformations.Add(popIn.Clone());
        // The ring turns once every 20 s, looping; the rays loop once every 40 s.
        ring.Transformations.Add(new Transformation(AnimationType.Rotation, 0f, MathHelper.TwoPi, DisplayInfo.Time, DisplayInfo.Time + 20000, EasingType.None) { Loop = true });

        float iconScale = 1f;
        icon.Transformations.Add(new Transformation(AnimationType.Fade, 0f, 1f, iconStart, iconStart + iconDuration / 2, EasingType.None));
        icon.Transformations.Add(new Transformation(AnimationType.Scale, iconScale * 0.9f, iconScale, iconStart, iconEnd, EasingType.OutElastic));
        icon.Transformations.Add(new Transformation(AnimationType.Rotation, -0.4f, 0f, iconStart, iconEnd, EasingType.OutElastic));
        icon.Transformations.Add(new Transformation(AnimationType.Scale, iconScale, iconScale * 0.8f, shrinkStart, shrinkEnd, EasingType.OutQuad));
        icon.Transformations.Add(new Transformation(AnimationType.Movement, icon.Position, new Vector2(0f, -20f), shrinkStart, shrinkEnd, EasingType.OutQuad));

        // The "unlocked" text appears during the same window in which the icon shrinks and rises.
        unlockedText.Transformations.Add(new Transformation(AnimationType.Scale, 1f, 0.8f, shrinkStart, shrinkEnd, EasingType.OutQuad));
        unlockedText.Transformations.Add(new Transformation(AnimationType.Fade, 0f, 1f, shrinkStart, shrinkEnd, EasingType.None));
        unlockedText.Transformations.Add(new Transformation(AnimationType.Movement, unlockedText.Position, new Vector2(0f, 40f), shrinkStart, shrinkEnd, EasingType.OutQuad));

        // The settle stage starts from the shrink stage's end values (scale 0.8, position 0,-20),
        // so the two stages join without a jump; the icon ends at scale 0.5 at 0,-30.
        icon.Transformations.Add(new Transformation(AnimationType.Scale, iconScale * 0.8f, iconScale * 0.5f, settleStart, settleEnd, EasingType.OutQuad));
        icon.Transformations.Add(new Transformation(AnimationType.Movement, new Vector2(0f, -20f), new Vector2(0f, -30f), settleStart, settleEnd, EasingType.OutQuad));

        unlockedText.Transformations.Add(new Transformation(AnimationType.Scale, 0.8f, 0.6f, settleStart, settleEnd, EasingType.OutQuad));
        // The "unlocked" text ends at scale 0.6, at 0,10, just under the icon.
        unlockedText.Transformations.Add(new Transformation(AnimationType.Movement, new Vector2(0f, 40f), new Vector2(0f, 10f), settleStart, settleEnd, EasingType.OutQuad));

        titleText.Transformations.Add(new Transformation(AnimationType.Fade, 0f, 1f, textStart, textEnd, EasingType.None));
        descriptionText.Transformations.Add(new Transformation(AnimationType.Fade, 0f, 1f, textStart + descriptionDelay, textEnd + descriptionDelay, EasingType.None));

        // The rays fade in over the whole opening, from T+200 to T+1400.
        rays.Transformations.Add(new Transformation(AnimationType.Fade, 0f, 1f, fadeInStart, iconEnd, EasingType.None));
        rays.Transformations.Add(new Transformation(AnimationType.Rotation, 0f, MathHelper.TwoPi, DisplayInfo.Time, DisplayInfo.Time + 40000, EasingType.None) { Loop = true });
    }

    internal override void DrawIfLoaded()
    {
        // Nothing is drawn until the screen reports it is loaded.
        if (!IsLoaded)
            return;

        base.DrawIfLoaded();
    }

    public override void UpdateAnimation()
    {
        if (!IsLoaded)
            return;

        if (halo != null)
        {
            // A burst is spawned only when three conditions hold: the halo is nearly opaque, at
            // least 60 ms have passed since the last burst, and the last frame took under 16 ms.
            // Slow frames therefore skip bursts.
            if (halo.Alpha > 0.9f && DisplayInfo.Time - lastParticleTime > 60 && DisplayInfo.ElapsedMilliseconds < 16)
            {
                lastParticleTime = DisplayInfo.Time;

                ParticleBurst particles = new ParticleBurst(200, 250f, 0f, TextureLoader.Load(StringTable.Get(-1423576073), TextureKind.All, null), Anchor.Centre, Origins.Centre, Alignment.Standard, Vector2.Zero, 0f, true, Color.White);
                particles.Additive = true;
                particles.Scale = 1.6f;
                particles.Spread = 0.4f;
                particles.Lifetime = 1200;
                AddSprite(particles);
            }

            if (GameClock.NewBeat)
            {
                // Rays is set together with halo in ShowAchievement, so it is non-null here. On
                // each beat the rays jump to scale 2.55 and ease back to 2.5 over half a beat.
                rays.Scale = 2.55f;
                rays.ScaleTo(2.5f, (int)(GameClock.GetBeatLength() / 2), EasingType.Out);
            }
        }

        base.UpdateAnimation();
    }
}
