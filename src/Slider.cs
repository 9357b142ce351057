/*
 * Builds and runs a slider: a hit object that follows a path from its control points over one or
 * more spans. Recalculate turns ControlPoints into a list of short straight CurveSegments with
 * running lengths, trims them to SpatialLength, and in the same pass builds the ball and
 * follow-circle movement, TickTimes, RepeatStartTimes, repeat circles and tick sprites, and sets
 * EndTime. Draw renders the visible part of the body into a texture taken from a static pool and
 * shows it through FadeOverlay and HeadSprites; ClearCache returns that texture and forces the
 * next render. During play, CheckHit judges TickTimes one entry at a time while the cursor follows
 * the ball, Update plays slide and tick sounds, and GetHitResult turns the share of hit entries
 * into a result. Editing methods change ControlPoints, SpanCount or SpatialLength and then call
 * Recalculate(true), so every derived list is rebuilt from those inputs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Audio;

/// <summary>
/// Overrides the HitObjectBase timing, position, tint, hit and sound members; most of its state is
/// derived and is valid only after Recalculate has run once.
/// </summary>
internal class Slider : HitObjectBase
{
	private double progressStart;

	private double progressEnd;

	private Vector2? cursorOverride;

	/// <summary>
	/// Raw repeat value from the constructor or Clone. CreateTicks divides by it, while
	/// Recalculate, Update, CheckHit and the sample lists use SpanCount, which is at least 1.
	/// </summary>
	private int repeatCount;

	/// <summary>
	/// Its movement transformations, built by Recalculate, are the reference path for the ball:
	/// CheckHit interpolates them to find the ball position at a given time.
	/// </summary>
	internal readonly Sprite2 SliderBall;

	/// <summary>
	/// Set only when the display container exists and the ball texture's Source is (TextureKind)1;
	/// every later use checks for null.
	/// </summary>
	internal readonly Sprite ReverseArrow;

	internal readonly Sprite ReverseArrowShadow;

	/// <summary>
	/// One SliderRepeat per span, including the last, rebuilt by Recalculate when a display
	/// container exists. With Head first, it forms the list GetAllHitObjects returns, so the
	/// per-circle sample lists use the same indices.
	/// </summary>
	internal readonly List<SliderRepeat> Repeats;

	/// <summary>
	/// Gets the same movement transformations as SliderBall; StartSnaking and StopSnaking remove
	/// and replace only its non-movement transformations.
	/// </summary>
	internal readonly Sprite2 FollowCircle;

	/// <summary>
	/// Taken from Manager.ObjectLayer. When null, the constructor builds no sprites and Recalculate
	/// computes only geometry and timing.
	/// </summary>
	protected SpriteContainer DisplayContainer;

	internal CurveType CurveKind;

	/// <summary>
	/// Draw starts its merge loop at this index; ClearCache sets it to 0, and Draw calls ClearCache
	/// just before that loop.
	/// </summary>
	private int drawnSegmentCount;

	/// <summary>
	/// Sprite that shows the rendered body texture. The texture comes from AcquireTexture in Draw
	/// and goes back to the pool in ClearCache; Recalculate sets its fade transformations once
	/// EndTime is known.
	/// </summary>
	internal Sprite FadeOverlay;

	/// <summary>
	/// CreateTicks appends head, tick, repeat and tail points here in the order SliderEvents.Create
	/// yields them.
	/// </summary>
	private List<ScalarHolder> childObjects = new List<ScalarHolder>();

	/// <summary>
	/// While true, the three per-circle lists are ignored and every sound uses HitSoundFlags,
	/// SampleSet and AdditionSet. EnsureSampleSets turns it off; ResetSampleSets, and
	/// SyncSampleSets when all entries match the defaults, turn it back on.
	/// </summary>
	internal bool usesDefaultSamples = true;

	/// <summary>
	/// Times of the TickTimes entries at each span end except the last, refilled by Recalculate;
	/// GetSampleInfo reads entry index - 1 for circle index 1 up to SpanCount - 1.
	/// </summary>
	internal List<int> RepeatStartTimes = new List<int>();

	/// <summary>
	/// Every judged time in order: ticks inside each span plus one entry per span end, the final
	/// one moved slightly earlier. Code that tells span ends from ticks divides Count by SpanCount
	/// and checks (index + 1) modulo that.
	/// </summary>
	internal List<int> TickTimes = new List<int>();

	/// <summary>
	/// HitSounds, NormalSamples and AdditionSamples are parallel lists indexed like
	/// GetAllHitObjects: 0 is the head and k is the k-th repeat circle.
	/// </summary>
	public List<HitSoundSet> HitSounds = new List<HitSoundSet>();

	public List<SampleSet> NormalSamples = new List<SampleSet>();

	public List<SampleSet> AdditionSamples = new List<SampleSet>();

	/// <summary>
	/// After construction, entry 0 equals Position; SetPosition shifts every entry, and
	/// MoveControlPoint keeps Position in step when entry 0 moves.
	/// </summary>
	internal List<Vector2> ControlPoints;

	/// <summary>
	/// Null until the first Recalculate that yields at least one segment; a rebuild that yields
	/// none leaves the previous list in place.
	/// </summary>
	internal List<CurveSegment> CurvePoints;

	/// <summary>
	/// In the arc case it is first the arc length, then Recalculate overwrites it with the summed
	/// segment length before trimming, so it holds the untrimmed path length that ReverseCurve
	/// compares with SpatialLength.
	/// </summary>
	internal double PathLength;

	/// <summary>
	/// Entry i is the path length up to the end of CurvePoints[i], measured after trimming. The
	/// list is non-decreasing, which BinarySearch in GetPositionAtDistance and FindIndex in Draw
	/// depend on.
	/// </summary>
	internal List<double> CumulativeLengths;

	internal HitCircle Head;

	/// <summary>
	/// Point the ball reaches after the last span, which is the path start when SpanCount is even;
	/// endPosition, by contrast, is always the end of the path.
	/// </summary>
	private Vector2 finalPosition;

	/// <summary>
	/// Draw compares this and drawClipped with the current state to decide whether a clipped body
	/// must be rendered again after a move.
	/// </summary>
	private Vector2 lastDrawPosition;

	private bool drawClipped;

	/// <summary>
	/// When set, Recalculate keeps the current BeatLength instead of reading Manager.GetVelocity,
	/// so timing is not rescaled.
	/// </summary>
	internal bool KeepScale;

	/// <summary>
	/// Set by FinishCurve while a curve is still being built; SetDragPoint acts only while it is
	/// set, and Draw then shows the full body without snaking.
	/// </summary>
	internal bool IsDraggingEnd;

	/// <summary>
	/// A pending drag point that the next Recalculate appends to ControlPoints and then either
	/// keeps as a provisional point or removes.
	/// </summary>
	private bool hasDragPoint;

	private Vector2 dragPoint;

	/// <summary>
	/// True when the drag point stayed in ControlPoints as a provisional last point; FinishCurve
	/// and SetDragPoint read it to keep or remove that point.
	/// </summary>
	internal bool HasTempPoint;

	/// <summary>
	/// Set by FinishCurve; the next Recalculate stores its tick count in previousTickCount and
	/// clears it, and FinishCurve reads it first to decide whether to record an undo step.
	/// </summary>
	private bool pendingUndo;

	private int previousTickCount;

	/// <summary>
	/// Kind actually used for the last build, which can differ from CurveKind when PerfectCurve
	/// falls back to Linear or Bezier; FinishCurve copies it into CurveKind when finished.
	/// </summary>
	internal CurveType ComputedCurveKind;

	/// <summary>
	/// Snaking progress of the last render. ClearCache sets it to 0 and releases the texture, so
	/// the next Draw cannot take its skip path.
	/// </summary>
	private float lastDrawProgress;

	/// <summary>
	/// While set, a selected body draws in a fixed red instead of the fixed blue; SetFlagged clears
	/// the cached body only when the value changes.
	/// </summary>
	private bool flagged;

	/// <summary>
	/// Button that began the current hold; CheckHit counts the hold only while CurrentButtons still
	/// shares a bit with it.
	/// </summary>
	private MouseButtons trackingButtons;

	/// <summary>
	/// Count of judged TickTimes entries that were hit; GetHitResult also adds one for a successful
	/// head.
	/// </summary>
	internal int HitTicks;

	/// <summary>
	/// Game time when following began; CheckHit credits an entry only when following began at or
	/// before the entry's time.
	/// </summary>
	private int trackingStartTime;

	internal bool IsSnaking;

	/// <summary>
	/// Index of the last passed TickTimes entry that Update has handled; -1 whenever the clock is
	/// outside StartTime to EndTime or not playing.
	/// </summary>
	private int lastTickIndex;

	internal int missedTicks;

	/// <summary>
	/// One flag per TickTimes entry, sized by Recalculate, so CheckHit can rebuild HitTicks and
	/// missedTicks after the clock goes back.
	/// </summary>
	internal bool[] tickHits;

	/// <summary>
	/// Static stack of render textures shared by every slider; a slider holds one only from Draw
	/// until its next ClearCache.
	/// </summary>
	private static Stack<Texture> texturePool;

	private static int texturesInUse;

	/// <summary>
	/// Path distance covered per 1000 ms: segment durations are 1000 * length / BeatLength, and
	/// ToTime uses the same ratio.
	/// </summary>
	internal double BeatLength;

	/// <summary>
	/// Always the end of the built path (the last segment's End), set by Recalculate and shifted by
	/// SetPosition.
	/// </summary>
	private Vector2 endPosition;

	/// <summary>
	/// Disposes every pooled texture and refills the pool with eight new ones sized from the
	/// current DisplayInfo.Area values.
	/// </summary>
	private static void RebuildTexturePool()
	{
		// Textures held by sliders right now are not in the stack, so they are not disposed here
		// and come back through ReleaseTexture with their old size.
		while (texturePool.Count > 0)
		{
			texturePool.Pop().Dispose();
		}
		texturePool.Clear();
		for (int i = 0; i < 8; i++)
		{
			CreatePooledTexture();
		}
	}

	/// <summary>
	/// Order matters here: Position is set before ControlPoints is adjusted, and usesDefaultSamples
	/// and HitSounds are set before CreateHeadObject, which reads HitSounds[0] when they are not
	/// the defaults.
	/// </summary>
	internal Slider(ItemSettings settings, Vector2 startPosition, int startTime, bool newCombo, HitSoundSet hitSound, CurveType curveType, int repeats, double length, List<Vector2> points, List<HitSoundSet> hitSounds, int comboOffset = 0)
		: base(settings)
	{
		ComputedCurveKind = (CurveKind = curveType);
		ComboOffset = comboOffset;
		DisplayContainer = Manager.ObjectLayer;
		StartTime = startTime;
		// EndTime equals StartTime until Recalculate derives it from the path.
		EndTime = startTime;
		Position = startPosition;
		BasePosition = startPosition;
		SetEndPosition(startPosition);
		HitSoundFlags = hitSound;
		SetRepeatCount(repeats);
		// ControlPoints always starts with Position; a null or empty list gets just that point.
		if (points == null)
		{
			ControlPoints = new List<Vector2>();
			ControlPoints.Add(Position);
		}
		else
		{
			// The caller's list is stored as is, not copied, so the insert below and later edits
			// change the caller's list as well.
			ControlPoints = points;
			if (ControlPoints.Count > 0)
			{
				if (ControlPoints[0] != Position)
				{
					ControlPoints.Insert(0, Position);
				}
			}
			else
			{
				ControlPoints.Add(Position);
			}
		}
		// SpanCount is at least 1, while SetRepeatCount above stores the raw value.
		SpanCount = Math.Max(1, repeats);
		// A null or empty list both count as default samples.
		usesDefaultSamples = hitSounds == null || hitSounds.Count == 0;
		if (!usesDefaultSamples)
		{
			HitSounds = hitSounds;
			// Only the capacity is set; these lists start empty, so GetSampleInfo falls back to
			// SampleSet and AdditionSet until they are filled.
			NormalSamples = new List<SampleSet>(repeats + 1);
			AdditionSamples = new List<SampleSet>(repeats + 1);
		}
		SpatialLength = length;
		HasBody = true;
		Repeats = new List<SliderRepeat>();
		Variant = SampleVariant.Slider;
		if (newCombo)
		{
			Variant |= SampleVariant.NewCombo;
		}
		if (DisplayContainer != null)
		{
			CreateHeadObject();
			// The follow circle starts fully transparent; StartSnaking adds the fade that makes it
			// visible.
			FollowCircle = new Sprite2(TextureLoader.LoadAnimation(StringTable.Get(-1423563742), (TextureKind)7, true), Anchor.Gamefield, osu.Graphics.Sprites.Origins.Centre, (Alignment)1, Position, 0.99f, false, Color.TransparentWhite, this);
			FollowCircle.ResetAnimation();
			Texture[] ballTextures = TextureLoader.LoadAnimation(StringTable.Get(-1423598444), (TextureKind)7, false);
			// A ball texture whose Source is (TextureKind)1 gets the skin colour and the two
			// reverse-arrow sprites; any other ball is white and has no arrows.
			bool isDefaultBall = ballTextures[0].Source == (TextureKind)1;
			SliderBall = new Sprite2(ballTextures, Anchor.Gamefield, osu.Graphics.Sprites.Origins.Centre, (Alignment)1, Position, 0.99f, false, isDefaultBall ? ColorPalette.GetSkinColour(StringTable.Get(-1423563765), true) : Color.White, this);
			SliderBall.RunAnimation = true;
			if (isDefaultBall)
			{
				Sprite reverseArrow = new Sprite(TextureLoader.Load(StringTable.Get(-1423563752), (TextureKind)7, null), Anchor.Gamefield, osu.Graphics.Sprites.Origins.Centre, (Alignment)1, Position, 1f, false, Color.White, null);
				reverseArrow.Additive = true;
				ReverseArrow = reverseArrow;
				ReverseArrowShadow = new Sprite(TextureLoader.Load(StringTable.Get(-1423563673), (TextureKind)7, null), Anchor.Gamefield, osu.Graphics.Sprites.Origins.Centre, (Alignment)1, Position, 0.98f, false, new Color(5, 5, 5), null);
			}
			// Depth is tied to EndTime + 10, which is still StartTime here; Recalculate sets it
			// again once EndTime is known.
			FadeOverlay = new Sprite((Texture)null, (Anchor)5, osu.Graphics.Sprites.Origins.TopLeft, (Alignment)1, Position, SpriteContainer.DepthAtTime(EndTime + 10), false, Color.White, null)
			{
				KeepsTexture = false
			};
		}
	}

	/// <summary>
	/// Runs once before any slider is used, so texturePool exists before any constructor, Draw or
	/// ClearCache touches it.
	/// </summary>
	static Slider()
	{
		// Eight textures are made up front. AcquireTexture grows the pool on demand, and the
		// DisplayInfo.AddResizeHandler callback refills it.
		texturePool = new Stack<Texture>();
		for (int i = 0; i < 8; i++)
		{
			CreatePooledTexture();
		}
		DisplayInfo.AddResizeHandler(new ActionWrapper(RebuildTexturePool));
	}

	/// <summary>
	/// Only stores the value; nothing is recalculated and the next Recalculate overwrites it.
	/// </summary>
	internal override void SetEndTime(int time)
	{
		EndTime = time;
	}

	/// <summary>
	/// The previous list's sprites get RemoveFromContainer() before HeadSprites is replaced, so HeadSprites always holds one
	/// sprite.
	/// </summary>
	internal override List<Sprite> GetHeadCircles()
	{
		HeadSprites?.ForEach(delegate(Sprite sprite)
		{
			sprite.RemoveFromContainer();
		});
		List<Sprite> result = (HeadSprites = new List<Sprite>
		{
			FadeOverlay.Clone()
		});
		return result;
	}

	/// <summary>
	/// lastTickIndex goes back to 0, not -1; Update sets -1 once the clock is outside the slider or
	/// not playing.
	/// </summary>
	internal override void Reset()
	{
		base.Reset();
		StopSounds();
		Head.Reset();
		lastTickIndex = 0;
	}

	internal double GetProgressStart()
	{
		return progressStart;
	}

	internal void SetProgressStart(double value)
	{
		progressStart = value;
	}

	internal double GetProgressEnd()
	{
		return progressEnd;
	}

	internal void SetProgressEnd(double value)
	{
		progressEnd = value;
	}

	internal Vector2? GetCursorOverride()
	{
		return cursorOverride;
	}

	internal void SetCursorOverride(Vector2? value)
	{
		cursorOverride = value;
	}

	public int GetRepeatCount()
	{
		return repeatCount;
	}

	public void SetRepeatCount(int value)
	{
		repeatCount = value;
	}

	public List<ScalarHolder> GetChildObjects()
	{
		return childObjects;
	}

	public void SetChildObjects(List<ScalarHolder> value)
	{
		childObjects = value;
	}

	internal override void __na3b14a80d7caf4288c9ade30()
	{
	}

	/// <summary>
	/// Example: SpatialLength 200, GetBeatLength 500, SpanCount 2, SliderMultiplier 1.4 and StartTime 1000 give 200 * 500 * 2 * 0.01 / 1.4 ≈
	/// 1428.6, plus StartTime, floored to 2428.
	/// </summary>
	internal int ComputeDuration()
	{
		return (int)Math.Floor(SpatialLength * Manager.Data.GetBeatLength(StartTime, true) * SpanCount * 0.01 / Manager.Data.SliderMultiplier + (double)StartTime);
	}

	/// <summary>
	/// Same formula as ComputeDuration with repeats in place of SpanCount. With the numbers from
	/// ComputeDuration and repeats 1: 1000 / 1.4 ≈ 714.3, plus 1000, floored to 1714.
	/// </summary>
	internal int ComputeDurationFor(int repeats)
	{
		return (int)Math.Floor(SpatialLength * Manager.Data.GetBeatLength(StartTime, true) * (double)repeats * 0.01 / Manager.Data.SliderMultiplier + (double)StartTime);
	}

	/// <summary>
	/// Solves the ComputeDuration formula for the length term. Example: Length() 1428, SliderMultiplier 1.4, SpanCount
	/// 2 and GetBeatLength 500 give about 200.
	/// </summary>
	internal double ComputeRepeatsAt()
	{
		return Length() * Manager.Data.SliderMultiplier * 100.0 / SpanCount / Manager.Data.GetBeatLength(StartTime, true);
	}

	protected virtual void CreateHeadObject()
	{
		// The head's position is truncated to whole units, and with per-circle samples it uses
		// HitSounds[0] as its own hit sound.
		Head = new SliderHeadCircle(Manager, new Vector2((int)Position.X, (int)Position.Y), StartTime, NewCombo(), (!usesDefaultSamples) ? HitSounds[0] : HitSoundFlags, ComboOffset);
	}

	internal override void ApplySamples(HitSoundSet sound, bool add, bool onlySelected)
	{
		// With onlySelected, nothing changes unless some circle is Selected. Per-circle lists are
		// created first so that single circles can be targeted.
		if (onlySelected)
		{
			if (HasAnyHit())
			{
				EnsureSampleSets();
				ApplyHitSound(sound, add, true);
			}
			return;
		}
		if (GetFlagged())
		{
			EnsureSampleSets();
		}
		else if (!usesDefaultSamples)
		{
			ApplyHitSound(sound, add, false);
		}
		base.ApplySamples(sound, add, false);
	}

	private void ApplyHitSound(HitSoundSet sound, bool add, bool onlySelected)
	{
		// HitSounds needs one entry per head and repeat; EnsureSampleSets provides SpanCount + 1.
		for (int i = 0; i < GetAllHitObjects().Count; i++)
		{
			if (GetAllHitObjects()[i].Selected || !onlySelected)
			{
				ApplyHitSound(sound, add, i);
			}
		}
	}

	/// <summary>
	/// With add the flag is ORed in; otherwise it is XORed, so it is toggled: a flag that is set is
	/// cleared, and one that is clear is set.
	/// </summary>
	private void ApplyHitSound(HitSoundSet sound, bool add, int index)
	{
		HitSounds[index] = (add ? (HitSounds[index] | sound) : (HitSounds[index] ^ sound));
	}

	/// <summary>
	/// The constructor builds no path, so EndTime, both end positions and RepeatStartTimes are
	/// copied; CurvePoints stay null and are rebuilt when first needed through Recalculate.
	/// </summary>
	internal override HitContext Clone()
	{
		List<HitSoundSet> hitSounds = null;
		if (HitSounds != null)
		{
			hitSounds = new List<HitSoundSet>();
			hitSounds.AddRange(HitSounds);
		}
		List<Vector2> points = new List<Vector2>();
		points.AddRange(ControlPoints);
		// SpanCount is passed as the repeat count, so the clone's raw repeat value equals this
		// slider's SpanCount.
		Slider clone = new Slider(Manager, Position, StartTime, SampleVariants.Has(Variant, SampleVariant.NewCombo), HitSoundFlags, CurveKind, SpanCount, SpatialLength, points, hitSounds, ComboOffset)
		{
			BasePosition = BasePosition
		};
		clone.SetStackIndex(StackIndex());
		clone.RepeatStartTimes = new List<int>(RepeatStartTimes);
		clone.EndTime = EndTime;
		clone.SetEndPosition(GetEndPosition());
		clone.Selected = Selected;
		clone.SetFlagged(GetFlagged());
		clone.ComboColourIndex = ComboColourIndex;
		clone.ComputedCurveKind = ComputedCurveKind;
		clone.SampleSet = SampleSet;
		clone.AdditionSet = AdditionSet;
		clone.CustomSampleIndex = CustomSampleIndex;
		clone.SampleVolume = SampleVolume;
		clone.SampleFile = SampleFile;
		clone.EndPosition(EndPosition());
		clone.SetTint(Colour);
		if (NormalSamples != null)
		{
			clone.NormalSamples = new List<SampleSet>(NormalSamples);
		}
		if (AdditionSamples != null)
		{
			clone.AdditionSamples = new List<SampleSet>(AdditionSamples);
		}
		return clone;
	}

	protected override void Dispose2(bool disposing)
	{
		if (disposing)
		{
			// ClearCache returns the body texture to the pool before FadeOverlay is disposed.
			ClearCache();
			if (FadeOverlay != null)
			{
				FadeOverlay.KeepsTexture = true;
				FadeOverlay.Dispose();
			}
		}
		base.Dispose2(disposing);
	}

	/// <summary>
	/// Clamped to 0..1 and scaled by SpatialLength; the result is relative to BasePosition, so callers add a base
	/// position.
	/// </summary>
	internal Vector2 PositionAtProgress(double progress)
	{
		double distance = CurveMath.Clamp(progress, 0.0, 1.0) * SpatialLength;
		return GetPositionAtDistance((float)distance) - BasePosition;
	}

	internal virtual void CreateTicks()
	{
		// Before Version 8 the tick spacing is BaseTickDistance as is; from Version 8 it is
		// divided by the velocity ratio at StartTime. Example: 100 with a ratio of 2 gives 50.
		double tickDistance = ((Manager.Data.Version < 8) ? Manager.BaseTickDistance : (Manager.BaseTickDistance / Manager.Data.GetVelocityRatio(StartTime)));
		// Per-millisecond velocity, so span times come out in milliseconds.
		double velocity = Manager.GetVelocity(StartTime) / 1000.0;
		// StartTime cancels out, so spanDuration is SpatialLength / velocity. Example: SpatialLength 200 at velocity 1.4
		// gives about 142.9 ms.
		double spanDuration = (double)(StartTime + (double)GetRepeatCount() * SpatialLength / velocity - (double)StartTime) / (double)GetRepeatCount();
		foreach (SliderEvent item in SliderEvents.Create(StartTime, spanDuration, velocity, tickDistance, SpatialLength, GetRepeatCount()))
		{
			// PositionAtProgress is relative to BasePosition, so tick and repeat points add
			// Position to place the point.
			Vector2 offset = PositionAtProgress(item.PathProgress);
			switch (item.Kind)
			{
			case SliderEventKind.Tick:
			{
				SliderTickPoint tick = new SliderTickPoint(this);
				tick.SetSpanIndex(item.SpanIndex);
				tick.SetSpanStartTime(item.SpanStartTime);
				tick.SetScalar(item.Time);
				tick.SetPosition(Position + offset);
				GetChildObjects().Add(tick);
				break;
			}
			case SliderEventKind.Head:
			{
				SliderHeadPoint head = new SliderHeadPoint(this);
				head.SetScalar(item.Time);
				// The head always sits at Position, whatever path offset the event carries.
				head.SetPosition(Position);
				GetChildObjects().Add(head);
				break;
			}
			case SliderEventKind.Tail:
			{
				SliderTailPoint tail = new SliderTailPoint(this);
				tail.SetSpanIndex(item.SpanIndex);
				tail.SetScalar(item.Time);
				// The tail uses GetEndPosition, where the ball finishes, which is the path start
				// when the span count is even.
				tail.SetPosition(GetEndPosition());
				GetChildObjects().Add(tail);
				break;
			}
			case SliderEventKind.Repeat:
			{
				SliderRepeatPoint repeat = new SliderRepeatPoint(this);
				repeat.SetSpanIndex(item.SpanIndex);
				// The repeat's scalar is the time its span ends: StartTime + (SpanIndex + 1) * spanDuration.
				repeat.SetScalar((double)StartTime + (double)(item.SpanIndex + 1) * spanDuration);
				repeat.SetPosition(Position + offset);
				GetChildObjects().Add(repeat);
				break;
			}
			}
		}
	}

	internal bool HasAnyHit()
	{
		// True when at least one of the head and repeat circles is Selected.
		return GetAllHitObjects().Find((HitCircle circle) => circle.Selected) != null;
	}

	internal List<HitCircle> GetAllHitObjects()
	{
		// A new list on every call, head first and repeats in order; callers that change it do not
		// change Repeats.
		List<HitCircle> list = new List<HitCircle>();
		list.Add(Head);
		Repeats.ForEach(list.Add);
		return list;
	}

	[SpecialName]
	public override Vector2 GetEndPosition()
	{
		return finalPosition;
	}

	[SpecialName]
	public override void SetEndPosition(Vector2 value)
	{
		finalPosition = value;
	}

	[SpecialName]
	public override int StackIndex()
	{
		// The stack index lives only on Head; SetStackIndex writes it there.
		return Head.StackIndex();
	}

	[SpecialName]
	public override void SetStackIndex(int value)
	{
		Head.SetStackIndex(value);
	}

	[SpecialName]
	internal override bool IsVisible()
	{
		// Active from PreEmpt before StartTime until FadeOutTime after EndTime.
		if (GameClock.CurrentTime >= StartTime - Manager.PreEmpt)
		{
			return !((double)GameClock.CurrentTime > (double)EndTime + ItemSettings.FadeOutTime);
		}
		return false;
	}

	internal override void Update()
	{
		base.Update();
		if (DisplayInfo.Mode == osu.OsuModes.Edit || hasDragPoint)
		{
			// In edit mode or while dragging, the call is unforced, so it rebuilds only when the
			// length is 0, no curve exists or a drag point is pending.
			Recalculate(false);
		}
		if (TickTimes.Count > 0)
		{
			int ticksPerSpan = TickTimes.Count / SpanCount;
			// Even spans run backwards. With 3 entries per span, lastTickIndex -1 gives (−1 + 4) /
			// 3 = 1, which is odd, so the ball goes forwards; index 2, the end of span 0, gives 6
			// / 3 = 2, which is even, so it goes backwards.
			SliderBall.SetReverse((lastTickIndex + ticksPerSpan + 1) / ticksPerSpan % 2 == 0);
			SliderBall.SetFlipped((lastTickIndex + ticksPerSpan + 1) / ticksPerSpan % 2 == 0 && ColorPalette.Current.SliderBallFlip);
			// Animation frame delay grows as BeatLength shrinks but never drops below one 60 Hz
			// frame. BeatLength 300 gives 8.3, raised to 16.7 ms; BeatLength 100 gives 25 ms.
			SliderBall.SetFrameDelay(Math.Max(150.0 / BeatLength * 1000.0 / 60.0, 1000.0 / 60.0));
		}
		int currentTick = -1;
		// The loop stops before the final entry, so currentTick is the last passed entry among all
		// but the final one, or -1 when none has passed.
		for (int i = 0; i < TickTimes.Count - 1 && TickTimes[i] <= GameClock.CurrentTime; i++)
		{
			currentTick = i;
		}
		if (GameClock.CurrentTime >= StartTime && GameClock.CurrentTime <= EndTime && GameClock.State == PlaybackState.Playing)
		{
			if (IsSnaking)
			{
				PlayHitSounds();
				if (currentTick > lastTickIndex)
				{
					lastTickIndex = currentTick;
					// A nonzero remainder means a tick inside a span and plays the tick sample.
					// Zero means a span end, which plays the circle sound for circle (index + 1) /
					// ticksPerSpan; with 3 per span, index 2 gives circle 1, the first repeat.
					if ((lastTickIndex + 1) % (TickTimes.Count / SpanCount) > 0)
					{
						PlayTickSound(true, lastTickIndex);
					}
					else
					{
						PlayTickSound(false, (lastTickIndex + 1) / (TickTimes.Count / SpanCount));
					}
					// Tick sprites are matched by TagNumeric, which Recalculate sets to the tick time.
					Sprite tickSprite = Sprites.Find(IsTickAtLastIndex);
					if (tickSprite != null && tickSprite.Transformations.Count > 1)
					{
						// The first fade to zero is the Hidden fade when present, otherwise the
						// span-end cut Recalculate adds; moving it to the tick time hides the tick
						// as soon as it is passed.
						Transformation fade = tickSprite.Transformations.Find((Transformation t) => t.Type == AnimationType.Fade && t.EndFloat == 0f);
						if (fade != null)
						{
							fade.StartTime = TickTimes[lastTickIndex];
							fade.EndTime = TickTimes[lastTickIndex];
						}
					}
					lastTickIndex = currentTick;
				}
			}
			else
			{
				// Not following: the slide sound stops, and lastTickIndex keeps advancing so no
				// tick sounds pile up when following resumes.
				StopSounds();
				lastTickIndex = currentTick;
			}
		}
		else
		{
			// Outside StartTime to EndTime, or when the track is not playing, tracking restarts from -1.
			lastTickIndex = -1;
		}
	}

	internal virtual void Recalculate(bool force)
	{
		// Without force this returns early unless SpatialLength is 0, no curve exists yet, or a drag point
		// is pending.
		force |= SpatialLength == 0.0 || CurvePoints == null || hasDragPoint;
		if (!force)
		{
			return;
		}
		int previousDuration = -1;
		// previousDuration stays -1 when Length() is below Manager.LongSliderDuration; that value selects the Manager.AddLongSlider
		// branch at the end.
		if ((double)Length() >= Manager.LongSliderDuration)
		{
			previousDuration = Length();
		}
		// Releases the rendered body so Draw renders the new path.
		ClearCache();
		if (!KeepScale)
		{
			BeatLength = Manager.GetVelocity(StartTime);
		}
		List<CurveSegment> list = new List<CurveSegment>();
		if (hasDragPoint)
		{
			// A drag point already in ControlPoints is not added twice, and the drag ends.
			// Otherwise it is appended as a provisional last point, which the check after trimming
			// keeps or removes.
			if (ControlPoints.Contains(dragPoint))
			{
				hasDragPoint = false;
			}
			else
			{
				ControlPoints.Add(dragPoint);
			}
		}
		// The cases jump to each other with goto: PerfectCurve falls to Linear or Bezier, and each
		// case sets ComputedCurveKind to the kind it actually built.
		switch (CurveKind)
		{
		case CurveType.Catmull:
		{
			// Each pair of neighbouring points becomes 50 segments. The point before the first is
			// the first point itself, and past the end the next point is extrapolated as next +
			// (next − current); three points give 100 segments.
			for (int k = 0; k < ControlPoints.Count - 1; k++)
			{
				Vector2 previous = ((k - 1 >= 0) ? ControlPoints[k - 1] : ControlPoints[k]);
				Vector2 current = ControlPoints[k];
				Vector2 next = ((k + 1 < ControlPoints.Count) ? ControlPoints[k + 1] : (current + (current - previous)));
				Vector2 afterNext = ((k + 2 < ControlPoints.Count) ? ControlPoints[k + 2] : (next + (next - current)));
				for (int l = 0; l < 50; l++)
				{
					list.Add(new CurveSegment(Vector2.CatmullRom(previous, current, next, afterNext, (float)l / 50f), Vector2.CatmullRom(previous, current, next, afterNext, (float)(l + 1) / 50f)));
				}
				// IsBoundary marks a control-point boundary, and Draw always ends a merged run there.
				list[list.Count - 1].IsBoundary = true;
			}
			ComputedCurveKind = CurveType.Catmull;
			break;
		}
		case CurveType.Bezier:
		{
			int segmentStart = 0;
			for (int j = 0; j < ControlPoints.Count; j++)
			{
				if (Manager.Data.Version > 8)
				{
					// For Version above 8, a point repeated at j and j+1 ends a Bezier segment, but
					// only before the last two points. Example: A B B C gives A-B and B-C, because
					// j++ skips the second copy.
					bool isSegmentEnd = j < ControlPoints.Count - 2 && ControlPoints[j] == ControlPoints[j + 1];
					if (isSegmentEnd || j == ControlPoints.Count - 1)
					{
						List<Vector2> segmentPoints = ControlPoints.GetRange(segmentStart, j - segmentStart + 1);
						// Two-point segments are straight lines; IsStraight lets Draw merge them with
						// the looser 32-unit threshold.
						if (segmentPoints.Count == 2)
						{
							CurveSegment straight = new CurveSegment(segmentPoints[0], segmentPoints[1]);
							int parts = 1;
							for (int part = 0; part < parts; part++)
							{
								list.Add(new CurveSegment(straight.Start + (straight.End - straight.Start) * ((float)part / (float)parts), straight.Start + (straight.End - straight.Start) * ((float)(part + 1) / (float)parts))
								{
									IsStraight = true
								});
							}
						}
						else if (Manager.Data.Version < 10)
						{
							List<Vector2> approximated = CurveMath.SampleBezier(segmentPoints);
							for (int p = 1; p < approximated.Count; p++)
							{
								list.Add(new CurveSegment(approximated[p - 1], approximated[p]));
							}
						}
						else
						{
							List<Vector2> approximated = CurveMath.FlattenBezier(segmentPoints);
							for (int q = 1; q < approximated.Count; q++)
							{
								list.Add(new CurveSegment(approximated[q - 1], approximated[q]));
							}
						}
						list[list.Count - 1].IsBoundary = true;
						if (isSegmentEnd)
						{
							j++;
						}
						segmentStart = j;
					}
					continue;
				}
				// Versions 7 and 8 split segments as above but flatten every segment, two-point
				// ones included, so none is marked IsStraight.
				if (Manager.Data.Version > 6)
				{
					bool isSegmentEnd = j < ControlPoints.Count - 2 && ControlPoints[j] == ControlPoints[j + 1];
					if (isSegmentEnd || j == ControlPoints.Count - 1)
					{
						List<Vector2> approximated = CurveMath.FlattenBezier(ControlPoints.GetRange(segmentStart, j - segmentStart + 1));
						for (int r = 1; r < approximated.Count; r++)
						{
							list.Add(new CurveSegment(approximated[r - 1], approximated[r]));
						}
						list[list.Count - 1].IsBoundary = true;
						if (isSegmentEnd)
						{
							j++;
						}
						segmentStart = j;
					}
					continue;
				}
				// For Version 6 and below, the segment runs up to and including the second copy of a
				// repeated point, and the next segment starts at that copy.
				bool isRepeatedPoint = j > 0 && ControlPoints[j] == ControlPoints[j - 1];
				if (isRepeatedPoint || j == ControlPoints.Count - 1)
				{
					List<Vector2> legacyPoints = CurveMath.FlattenBezier(ControlPoints.GetRange(segmentStart, j - segmentStart + 1));
					for (int u = 1; u < legacyPoints.Count; u++)
					{
						list.Add(new CurveSegment(legacyPoints[u - 1], legacyPoints[u]));
					}
					list[list.Count - 1].IsBoundary = true;
					// The repeated point starts the next segment too, so both segments share it.
					segmentStart = j;
				}
			}
			ComputedCurveKind = CurveType.Bezier;
			break;
		}
		case CurveType.PerfectCurve:
		{
			// Fewer than 3 points build as Linear and more than 3 as Bezier; only exactly 3 points
			// can form a circular arc.
			if (ControlPoints.Count < 3)
			{
				goto case CurveType.Linear;
			}
			if (ControlPoints.Count > 3)
			{
				goto case CurveType.Bezier;
			}
			Vector2 arcStart = ControlPoints[0];
			Vector2 arcMiddle = ControlPoints[1];
			Vector2 arcEnd = ControlPoints[2];
			if (CurveMath.AreCollinear(arcStart, arcMiddle, arcEnd))
			{
				// The Linear case changes ComputedCurveKind only when CurveKind is Linear or there
				// are fewer than 3 points, so three collinear points keep PerfectCurve here.
				ComputedCurveKind = CurveType.PerfectCurve;
				goto case CurveType.Linear;
			}
			CurveMath.CircleThrough(arcStart, arcMiddle, arcEnd, out var centre, out var radius, out var startAngle, out var endAngle);
			if (DisplayInfo.Mode == osu.OsuModes.Edit)
			{
				// The box takes the two arc ends plus each point at a multiple of π/2 inside the
				// angle range. Angles 0.3 to 2.0 start at quarter (int)(0.3 · 2 / π + 1) = 1, so
				// only π/2 is added.
				BoundingBox bounds = new BoundingBox(new Vector2[2]
				{
					CurveMath.PointOnCircle(centre, radius, startAngle),
					CurveMath.PointOnCircle(centre, radius, endAngle)
				});
				double minAngle = Math.Min(startAngle, endAngle);
				double maxAngle = Math.Max(startAngle, endAngle);
				for (int quarter = (int)(minAngle * 2.0 / Math.PI + 1.0); quarter * 0.5f * Math.PI < maxAngle; quarter++)
				{
					bounds.Add(CurveMath.PointOnCircle(centre, radius, quarter * 0.5f * Math.PI));
				}
				// While dragging, an arc wider than 512 or taller than 384 is built as Bezier
				// instead; otherwise the limit is 640 in both directions.
				if (hasDragPoint && (bounds.Width().Value > 512f || bounds.Height().Value > 384f))
				{
					goto case CurveType.Bezier;
				}
				if (bounds.Width().Value > 640f || bounds.Height().Value > 640f)
				{
					goto case CurveType.Bezier;
				}
			}
			PathLength = Math.Abs((endAngle - startAngle) * radius);
			// One segment per 8 units of arc. Radius 100 over 1.5 radians gives 150 units and 18
			// segments; below 2, the arc is a single chord from start to end.
			int arcSegments = (int)(PathLength * 0.125);
			Vector2 previousPoint = arcStart;
			for (int n = 1; n < arcSegments; n++)
			{
				double t = (double)n / (double)arcSegments;
				// Angles are interpolated linearly from startAngle to endAngle, so the direction
				// follows the sign of endAngle − startAngle.
				double theta = endAngle * t + startAngle * (1.0 - t);
				Vector2 point = CurveMath.PointOnCircle(centre, radius, theta);
				list.Add(new CurveSegment(previousPoint, point));
				previousPoint = point;
			}
			list.Add(new CurveSegment(previousPoint, arcEnd));
			ComputedCurveKind = CurveType.PerfectCurve;
			break;
		}
		case CurveType.Linear:
		{
			for (int i = 1; i < ControlPoints.Count; i++)
			{
				CurveSegment straightSegment = new CurveSegment(ControlPoints[i - 1], ControlPoints[i]);
				int linearParts = 1;
				for (int m = 0; m < linearParts; m++)
				{
					list.Add(new CurveSegment(straightSegment.Start + (straightSegment.End - straightSegment.Start) * ((float)m / (float)linearParts), straightSegment.Start + (straightSegment.End - straightSegment.Start) * ((float)(m + 1) / (float)linearParts))
					{
						IsStraight = true
					});
				}
				list[list.Count - 1].IsBoundary = true;
			}
			if (CurveKind == CurveType.Linear || ControlPoints.Count < 3)
			{
				ComputedCurveKind = CurveType.Linear;
			}
			break;
		}
		}
		double totalLength = 0.0;
		int segmentCount = list.Count;
		for (int segmentIndex = 0; segmentIndex < segmentCount; segmentIndex++)
		{
			totalLength += list[segmentIndex].Length();
		}
		PathLength = totalLength;
		int tickCount = 0;
		// Same tick spacing rule as CreateTicks: divided by the velocity ratio only from Version
		// 8.
		double tickDistance = ((Manager.Data.Version < 8) ? Manager.BaseTickDistance : (Manager.BaseTickDistance / Manager.Data.GetVelocityRatio(StartTime)));
		if (totalLength > 0.0)
		{
			// The length is derived again only while dragging or after a caller set SpatialLength
			// to 0, as MoveControlPoint and InsertControlPoint do; otherwise the stored length
			// wins and the path is trimmed or extended to it.
			if (hasDragPoint || SpatialLength == 0.0)
			{
				if (Editor.Instance != null && Editor.SnapEnabled)
				{
					// Snaps the length to whole snap steps; the +1 lets a path just short of a
					// step round up. Example: path 199.5 with a step of 50 gives 200.5 / 50 = 4
					// steps and SpatialLength 200, and the trimming below then extends the last segment by
					// 0.5.
					double snapDistance = tickDistance * Manager.Data.SliderTickRate / Editor.Instance.BeatDivisor;
					tickCount = (int)Math.Max(0.0, (totalLength + 1.0) / snapDistance);
					SpatialLength = (double)tickCount * snapDistance;
				}
				else
				{
					// Without snapping, SpatialLength is the full path length and tickCount is the
					// number of whole tick spacings in it.
					tickCount = (int)(totalLength / tickDistance);
					SpatialLength = totalLength;
				}
			}
			// Caps the spacing so a path shorter than one spacing still gets a usable tick
			// distance.
			if (tickDistance > SpatialLength)
			{
				tickDistance = SpatialLength;
			}
			if (pendingUndo)
			{
				// tickCount is 0 here unless the drag or zero-length branch above computed it; the
				// stored value is the baseline for the next drag comparison.
				previousTickCount = tickCount;
				pendingUndo = false;
			}
			// Makes the path length equal SpatialLength. Whole trailing segments are dropped while the
			// excess covers them, then the last one is cut. Example: excess 30 with a last segment
			// of 40 shortens it to 10; with a last segment of 20 it is removed and 10 is cut from
			// the one before. A negative excess lengthens the last segment along its direction.
			double excess = totalLength - SpatialLength;
			while (list.Count > 0)
			{
				CurveSegment lastSegment = list[list.Count - 1];
				float lastLength = Vector2.Distance(lastSegment.Start, lastSegment.End);
				if ((double)lastLength > excess + 0.0001)
				{
					if (lastSegment.End != lastSegment.Start)
					{
						lastSegment.End = lastSegment.Start + Vector2.Normalize(lastSegment.End - lastSegment.Start) * ((float)lastSegment.Length() - (float)excess);
					}
					break;
				}
				list.Remove(lastSegment);
				excess -= lastLength;
			}
		}
		if (hasDragPoint)
		{
			// The provisional drag point is dropped only when it leaves the snapped tick count
			// equal to the baseline and that count is nonzero; otherwise it stays and HasTempPoint
			// marks it.
			if (tickCount == previousTickCount && tickCount != 0)
			{
				ControlPoints.RemoveAt(ControlPoints.Count - 1);
				HasTempPoint = false;
			}
			else
			{
				HasTempPoint = true;
			}
			hasDragPoint = false;
		}
		segmentCount = list.Count;
		// When trimming removed every segment, CurvePoints and CumulativeLengths keep their
		// previous contents.
		if (segmentCount > 0)
		{
			CurvePoints = list;
			if (CumulativeLengths == null)
			{
				CumulativeLengths = new List<double>(segmentCount);
			}
			else
			{
				CumulativeLengths.Clear();
			}
			totalLength = 0.0;
			foreach (CurveSegment segment in list)
			{
				totalLength += segment.Length();
				CumulativeLengths.Add(totalLength);
			}
		}
		if (DisplayContainer != null)
		{
			if (Sprites.Count > 0)
			{
				// Old sprites leave the container before the lists are rebuilt, and all of them
				// are added back together near the end.
				DisplayContainer.RemoveRange(Sprites);
			}
			FollowCircle.Transformations.Clear();
			SliderBall.Transformations.Clear();
			if (ReverseArrow != null)
			{
				ReverseArrow.Transformations.Clear();
			}
			if (ReverseArrowShadow != null)
			{
				ReverseArrowShadow.Transformations.Clear();
			}
			TickTimes.Clear();
			Repeats.Clear();
		}
		// With no segments, timing, ticks, repeats and end positions are not rebuilt.
		if (segmentCount < 1)
		{
			return;
		}
		if (DisplayContainer != null)
		{
			Sprites.Clear();
			FadeSprites.Clear();
			// Head sprites are taken over (Tag set to this) and listed first.
			for (int h = 0; h < Head.Sprites.Count; h++)
			{
				Sprite headSprite = Head.Sprites[h];
				headSprite.Tag = this;
				Sprites.Add(headSprite);
			}
			FadeSprites.AddRange(Head.FadeSprites);
			// Sprites are listed head first, then follow circle, arrows and ball, then ticks and
			// repeats, and FadeOverlay last; SortSprites orders them afterwards.
			Sprites.Add(FollowCircle);
			if (ReverseArrow != null)
			{
				Sprites.Add(ReverseArrow);
			}
			if (ReverseArrowShadow != null)
			{
				Sprites.Add(ReverseArrowShadow);
			}
			Sprites.Add(SliderBall);
			if (list.Count > 2)
			{
				// The angle runs from the first segment's end back to its start, so the ball is
				// flipped when the path first heads toward smaller X; this happens only with more
				// than two segments.
				float ballAngle = (float)Math.Atan2(list[0].Start.Y - list[0].End.Y, list[0].Start.X - list[0].End.X);
				SliderBall.SetFlipHorizontal(ballAngle >= -(float)Math.PI / 2f && ballAngle <= (float)Math.PI / 2f);
			}
		}
		// carried and distanceTravelled persist across spans, so tick spacing continues through
		// each turn of the path.
		bool isFirstSpan = true;
		double distanceTravelled = 0.0;
		double currentTime = StartTime;
		Vector2 to = default(Vector2);
		Vector2 from = default(Vector2);
		double carried = 0.0;
		EndPosition(list[segmentCount - 1].End);
		osu_common.Mods mods = (osu_common.Mods)Manager.ModBits;
		bool hidden = (mods & osu_common.Mods.Hidden) > (osu_common.Mods)0;
		for (int span = 0; span < SpanCount; span++)
		{
			double remainingLength = totalLength;
			bool reachedEnd = false;
			int spanStartTime = (int)currentTime;
			List<Sprite> spanTicks = new List<Sprite>();
			// A tick that would land within 1% of BeatLength of the span end is not made; that
			// entry becomes the span-end entry instead.
			double minimumGap = 0.01 * BeatLength;
			bool reversed = span % 2 == 1;
			int first = (reversed ? (segmentCount - 1) : 0);
			int stop = (reversed ? (-1) : segmentCount);
			int step = (reversed ? (-1) : 1);
			for (int index = first; index != stop; index += step)
			{
				CurveSegment segment = list[index];
				// The length comes from CumulativeLengths, so a trimmed last segment counts only
				// its trimmed part.
				float segmentLength = (float)(CumulativeLengths[index] - ((index == 0) ? 0.0 : CumulativeLengths[index - 1]));
				if (reversed)
				{
					from = segment.End;
					to = segment.Start;
				}
				else
				{
					from = segment.Start;
					to = segment.End;
				}
				// Segment length 10 at BeatLength 200 gives 50 ms.
				double segmentDuration = (double)(1000f * segmentLength) / BeatLength;
				if (DisplayContainer != null)
				{
					// The same Transformation object goes into all four lists, so changing it, as
					// SetPosition does through SliderBall, moves the follow circle and arrows as
					// well.
					Transformation movement = new Transformation(from, to, (int)currentTime, (int)(currentTime + segmentDuration), EasingType.None);
					FollowCircle.Transformations.Add(movement);
					SliderBall.Transformations.Add(movement);
					if (ReverseArrow != null)
					{
						ReverseArrow.Transformations.Add(movement);
					}
					if (ReverseArrowShadow != null)
					{
						ReverseArrowShadow.Transformations.Add(movement);
					}
				}
				currentTime += segmentDuration;
				carried += (double)segmentLength;
				while (carried >= tickDistance && !reachedEnd)
				{
					distanceTravelled += tickDistance;
					carried -= tickDistance;
					remainingLength -= tickDistance;
					reachedEnd = remainingLength <= minimumGap;
					if (reachedEnd)
					{
						break;
					}
					// Tick times come from total distance travelled, so they keep rising through
					// reversed spans.
					int tickTime = ToTime((float)distanceTravelled);
					TickTimes.Add(tickTime);
					if (DisplayContainer == null)
					{
						continue;
					}
					// The tick is placed carried units back from the segment end. Segment length
					// 10 with 4 carried gives ratio 0.6, 6 units from the start of the segment.
					float ratio = 1f - (float)(carried / Vector2.Distance(from, to));
					Vector2 tickPosition = from + (to - from) * ratio;
					Sprite tick = new Sprite(TextureLoader.Load(StringTable.Get(-1423563660), (TextureKind)7, null), Anchor.Gamefield, osu.Graphics.Sprites.Origins.Centre, (Alignment)1, tickPosition, SpriteContainer.DepthAtTime(StartTime - 5), false, Color.White, this);
					if (tick.GetTexture().Source == (TextureKind)1)
					{
						tick.Additive = true;
					}
					if (isFirstSpan)
					{
						// First-span ticks fade in over 150 ms, starting halfway between StartTime and
						// the tick time, moved earlier by FadeIn. Example: StartTime 1000, tick 1400 and
						// FadeIn 600 give 600 to 750.
						int fadeInStart = (tickTime - StartTime) / 2 + StartTime - Manager.FadeIn;
						int fadeInEnd = fadeInStart + 150;
						tick.Transformations.Add(new Transformation(AnimationType.Fade, 0f, 1f, fadeInStart, fadeInEnd, EasingType.None));
						if (hidden)
						{
							tick.Transformations.Add(new Transformation(AnimationType.Fade, 1f, 0f, Math.Max(fadeInEnd, tickTime - 1000), tickTime, EasingType.None));
						}
						tick.Transformations.Add(new Transformation(AnimationType.Scale, 0.5f, 1.2f, fadeInStart, fadeInEnd, EasingType.None));
						tick.Transformations.Add(new Transformation(AnimationType.Scale, 1.2f, 1f, fadeInEnd, fadeInEnd + 150, EasingType.FadeIn));
					}
					else
					{
						// Later-span ticks appear halfway between the span start and the tick,
						// fading in over 200 ms. Span start 2000 and tick 2400 give a fade from
						// 2000 to 2200.
						int appearTime = spanStartTime + (tickTime - spanStartTime) / 2;
						tick.Transformations.Add(new Transformation(AnimationType.Fade, 0f, 1f, appearTime - 200, appearTime, EasingType.None));
						if (hidden)
						{
							tick.Transformations.Add(new Transformation(AnimationType.Fade, 1f, 0f, Math.Max(appearTime, tickTime - 1000), tickTime, EasingType.None));
						}
						tick.Transformations.Add(new Transformation(AnimationType.Scale, 0.5f, 1.2f, appearTime - 200, appearTime - 50, EasingType.None));
						tick.Transformations.Add(new Transformation(AnimationType.Scale, 1.2f, 1f, appearTime - 50, appearTime + 150, EasingType.FadeIn));
					}
					float radiusSquared = (Manager.CircleRadius * Manager.CircleRadius);
					// In play mode, ticks within one circle radius of the path end or of Position
					// keep their time in TickTimes but get no sprite.
					if (DisplayInfo.Mode != osu.OsuModes.Play || (Vector2.DistanceSquared(tickPosition, EndPosition()) >= radiusSquared && Vector2.DistanceSquared(tickPosition, Position) >= radiusSquared))
					{
						Sprites.Add(tick);
						spanTicks.Add(tick);
					}
					tick.TagNumeric = tickTime;
				}
			}
			distanceTravelled += carried;
			// The span end is always recorded as an entry, whether or not the last tick was
			// skipped by the gap rule.
			TickTimes.Add(ToTime((float)distanceTravelled));
			if (reachedEnd)
			{
				carried = 0.0;
			}
			else
			{
				// This makes ticks in the next span fall on the same spots as in this one. Span
				// 250 with spacing 100 has ticks at 100 and 200 and 50 left over; distance goes
				// back to 200 and carried becomes 50, so the next tick is 50 units into the
				// return, at path position 200.
				distanceTravelled -= tickDistance - carried;
				carried = tickDistance - carried;
			}
			if (DisplayContainer != null)
			{
				foreach (Sprite spanTick in spanTicks)
				{
					// An instant fade to zero at the span end hides every tick of this span once
					// the span is over.
					spanTick.Transformations.Add(new Transformation(AnimationType.Fade, 0f, 0f, (int)currentTime, (int)currentTime, EasingType.None));
				}
			}
			float arrowAngle = (float)Math.Atan2(from.Y - to.Y, from.X - to.X);
			// The first repeat appears FadeIn before StartTime with snaking, otherwise PreEmpt
			// before it. Later ones appear one span duration before their span starts: a span from
			// 2000 to 2500 gives 1500.
			int repeatAppearTime = (isFirstSpan ? (StartTime - (IsSnakingEnabled() ? Manager.FadeIn : Manager.PreEmpt)) : (spanStartTime - (int)(currentTime - spanStartTime)));
			if (DisplayContainer != null)
			{
				SliderRepeat repeat = new SliderRepeat(Manager, to, (int)currentTime, repeatAppearTime, isFirstSpan, span < SpanCount - 1, arrowAngle, this);
				repeat.SetTint(Head.Body.InitialColour);
				Repeats.Add(repeat);
				if (isFirstSpan)
				{
					FadeSprites.AddRange(repeat.FadeSprites);
				}
				Sprites.AddRange(repeat.Sprites);
			}
			isFirstSpan = false;
		}
		if (Selected && Repeats.Count > 0)
		{
			Repeats[0].ResetColor();
		}
		// Ends at the last point traversed, which is the path start when SpanCount is even.
		SetEndPosition(to);
		// EndTime comes from the summed segment times, not from SpatialLength directly.
		EndTime = (int)currentTime;
		if (DisplayContainer != null)
		{
			// Depth is recomputed now that EndTime is final.
			FadeOverlay.Depth = SpriteContainer.DepthAtTime(EndTime + 10);
			FadeOverlay.Transformations.Clear();
			FadeOverlay.Transformations.Add(new Transformation(AnimationType.Fade, 0f, 1f, StartTime - Manager.PreEmpt, StartTime - Manager.PreEmpt + (int)ItemSettings.FadeInTime, EasingType.None));
			// With Hidden the body fades out from the end of its fade-in until EndTime; otherwise
			// it fades out over FadeOutTime after EndTime.
			FadeOverlay.Transformations.Add((hidden ? new Transformation(AnimationType.Fade, 1f, 0f, StartTime - Manager.PreEmpt + (int)ItemSettings.FadeInTime, EndTime, EasingType.FadeIn) : new Transformation(AnimationType.Fade, 1f, 0f, EndTime, EndTime + (int)ItemSettings.FadeOutTime, EasingType.None)));
			Sprites.Add(FadeOverlay);
			FadeSprites.Add(FadeOverlay);
		}
		if (TickTimes.Count > 0)
		{
			// The final entry moves 36 ms earlier, but never before StartTime + Length() / 2. Example:
			// end 2000 with StartTime + Length() / 2 = 1500 gives 1964.
			TickTimes[TickTimes.Count - 1] = Math.Max(StartTime + Length() / 2, TickTimes[TickTimes.Count - 1] - 36);
		}
		tickHits = new bool[TickTimes.Count];
		RepeatStartTimes.Clear();
		// Integer division: 9 entries over 3 spans give 3 per span, so entries 2 and 5 become
		// repeat start times; the last entry is never included.
		int ticksPerSpan = TickTimes.Count / SpanCount;
		if (ticksPerSpan > 0)
		{
			for (int t = 0; t < TickTimes.Count - 1; t++)
			{
				if ((t + 1) % ticksPerSpan == 0)
				{
					RepeatStartTimes.Add(TickTimes[t]);
				}
			}
		}
		// Following is cancelled by a rebuild, because StopSnaking replaces the follow circle's
		// fades on the new transformations.
		if (IsSnaking)
		{
			StopSnaking();
		}
		if (DisplayContainer != null)
		{
			DisplayContainer.Add(Sprites);
		}
		SortSprites();
		// Only for objects in Manager.HitObjects. Manager.AddLongSlider runs when the duration was below LongSliderDuration before or
		// has grown. When it falls below LongSliderDuration, LongSliderCount counts down and ClearLongSliders runs at 0.
		if (Manager.HitObjects.Contains(this))
		{
			if (previousDuration < 0)
			{
				// A previousDuration of -1 always registers the slider, whatever its new length.
				Manager.AddLongSlider(this, true);
			}
			else if (Length() < Manager.LongSliderDuration)
			{
				Manager.LongSliderCount--;
				if (Manager.LongSliderCount == 0)
				{
					Manager.ClearLongSliders();
				}
			}
			else if (Length() > previousDuration)
			{
				Manager.AddLongSlider(this, true);
			}
		}
	}

	internal override void Draw()
	{
		if (DisplayInfo.PlayfieldHidden)
		{
			return;
		}
		// With a rendered body, drawing continues only on fixed ticks; without a texture it always
		// continues.
		if (FadeOverlay != null && FadeOverlay.GetTexture() != null && !DisplayInfo.IsFixedTick)
		{
			return;
		}
		if (!IsVisible() || CurvePoints == null)
		{
			ClearCache();
			return;
		}
		// With snaking, the body reaches full length PreEmpt / 3 ms after it appears. Example: PreEmpt
		// 1200 gives full length 400 ms after StartTime - 1200.
		float progress = (IsSnakingEnabled() && !IsDraggingEnd && !Selected) ? Math.Min(1f, (float)(GameClock.CurrentTime - (StartTime - Manager.PreEmpt)) / ((float)Manager.PreEmpt / 3f)) : 1f;
		// Redraw is skipped when progress is unchanged, the position is unchanged or the last draw
		// was not clipped, and the texture exists with ContentLost false.
		if (lastDrawProgress == progress)
		{
			if (Position == lastDrawPosition || !drawClipped)
			{
				if (FadeOverlay != null && FadeOverlay.GetTexture() != null && !FadeOverlay.GetTexture().ContentLost)
				{
					return;
				}
			}
		}
		lastDrawPosition = Position;
		ClearCache();
		lastDrawProgress = progress;
		List<CurveSegment> segments = new List<CurveSegment>();
		int runStart = 0;
		bool merging = false;
		double drawLength = progress * SpatialLength;
		// Counts the segments needed for the drawn length; with CumulativeLengths 10, 20, 30 and
		// drawLength 15, FindIndex gives 1, so 2 segments, and remaining is 15 − 10 = 5. No match
		// gives 0, which becomes all segments.
		int segmentCount = ((progress >= 1f) ? CurvePoints.Count : (CumulativeLengths.FindIndex((double length) => length > drawLength) + 1));
		if (segmentCount == 0)
		{
			segmentCount = CurvePoints.Count;
		}
		float remaining = ((progress < 1f) ? ((float)drawLength - ((segmentCount == 1) ? 0f : ((float)CumulativeLengths[segmentCount - 2]))) : 0f);
		DisplayInfo.Playfield.ToScreen(Position);
		DisplayInfo.Playfield.ToScreen(EndPosition());
		for (int i = drawnSegmentCount; i < segmentCount; i++)
		{
			if (!merging)
			{
				runStart = i;
			}
			bool isLast = i == segmentCount - 1;
			int threshold = (CurvePoints[i].IsStraight ? 32 : 6);
			// Consecutive segments merge into one chord until it spans more than 6 units (32 for
			// straight ones), reaches an IsBoundary boundary, or reaches the last two segments.
			if (Vector2.Distance(CurvePoints[runStart].Start, CurvePoints[i].End) > (float)threshold || isLast || CurvePoints[i].IsBoundary || i == segmentCount - 2)
			{
				// The partial last run is drawn as a chord from the run start, cut to remaining
				// units along that direction.
				if (isLast && remaining > 0f)
				{
					CurveSegment lastSegment = new CurveSegment(CurvePoints[runStart].Start, CurvePoints[i].End);
					lastSegment.End = lastSegment.Start + Vector2.Normalize(lastSegment.End - lastSegment.Start) * remaining;
					DisplayInfo.Playfield.ToScreen(ref lastSegment);
					segments.Add(lastSegment);
				}
				else if (runStart == i)
				{
					segments.Add(DisplayInfo.Playfield.ToScreen(CurvePoints[i]));
				}
				else
				{
					segments.Add(DisplayInfo.Playfield.ToScreen(new CurveSegment(CurvePoints[runStart].Start, CurvePoints[i].End)));
				}
				merging = false;
			}
			else
			{
				merging = true;
			}
		}
		drawnSegmentCount = segmentCount;
		if (segmentCount == 0)
		{
			return;
		}
		// The box seeds on the first Start and grows with each End, then pads 1.15 radii on every
		// side; a radius of 40 adds 46 units each way.
		int left = 0;
		int top = 0;
		float radius = Manager.CircleRadius * DisplayInfo.Playfield.GetScaleFactor();
		int width;
		int height;
		if (segments.Count > 0)
		{
			Vector2 min = segments[0].Start;
			Vector2 max = segments[0].Start;
			for (int j = 0; j < segments.Count; j++)
			{
				CurveSegment segment = segments[j];
				if (segment.End.X < min.X)
				{
					min.X = segment.End.X;
				}
				else if (segment.End.X > max.X)
				{
					max.X = segment.End.X;
				}
				if (segment.End.Y < min.Y)
				{
					min.Y = segment.End.Y;
				}
				else if (segment.End.Y > max.Y)
				{
					max.Y = segment.End.Y;
				}
			}
			width = (int)(max.X - min.X + radius * 2.3);
			height = (int)(max.Y - min.Y + radius * 2.3);
			left = (int)(min.X - radius * 1.15);
			top = (int)(min.Y - radius * 1.15);
		}
		else
		{
			// Without segments the texture is a square of 2.2 radii with left and top at 0.
			width = (int)(radius * 2.2);
			height = (int)(radius * 2.2);
		}
		bool useSkinColour = ColorPalette.GetSkinColour(StringTable.Get(-1423563681), true).A > 0;
		// Taiko uses a fixed colour; a ComboColourIndex outside ComboColours falls back to white.
		Color colour = ((AppState.GetBeatmap().GetPlayMode() == osu_common.PlayModes.Taiko) ? new Color(252, 184, 6) : ((ComboColourIndex >= Manager.ComboColours.Count) ? new Color(255, 255, 255) : Manager.ComboColours[ComboColourIndex]));
		int comboIndex;
		if (Colour != Color.Gray && MatchSetup.CurrentMatch?.matchTeamType == MatchTeamTypes.TagCoop && MatchSetup.TeamColourOverride != Color.TransparentWhite)
		{
			colour = MatchSetup.TeamColourOverride;
			comboIndex = -2;
		}
		else if (useSkinColour)
		{
			comboIndex = 0;
		}
		else if (Colour == Color.Gray && colour != Color.Gray)
		{
			colour = Color.Gray;
			comboIndex = -1;
		}
		else
		{
			comboIndex = ComboColourIndex;
		}
		if (Head.Body.GetTexture() != null)
		{
			// The loaded texture is not kept here; only the call is made.
			TextureLoader.Load(Head.Body.GetTexture().DisplayName + StringTable.Get(-1423563266), (TextureKind)7, null);
		}
		Texture repeatTexture = ((Repeats.Count > 0) ? Repeats[0].Body.GetTexture() : null);
		if (repeatTexture != null)
		{
			TextureLoader.Load(repeatTexture.DisplayName + StringTable.Get(-1423563266), (TextureKind)7, null);
		}
		// Rounded up to powers of two: a width of 300 becomes 512.
		width = TextureSize.NextPowerOfTwo(width);
		height = TextureSize.NextPowerOfTwo(height);
		int offsetY = Math.Max(-top, 0);
		int offsetX = Math.Max(-left, 0);
		// A body clipped at the left or top is re-rendered when Position changes, because the skip
		// test in Draw checks drawClipped.
		drawClipped = left < 0 || top < 0;
		if ((bool)ApiConstants.SliderBodiesHidden)
		{
			return;
		}
		bool previousState = RendererState.Batching;
		// Batching is off while rendering into the texture and is restored to its earlier state
		// afterwards.
		RendererState.Batching = false;
		if (FadeOverlay.GetTexture() == null)
		{
			FadeOverlay.SetTexture(AcquireTexture());
		}
		using (RenderTarget target = new RenderTarget(FadeOverlay.GetTexture().Id, OpenTK.Graphics.ES20.RenderbufferInternalFormat.DepthComponent16))
		{
			target.Bind();
			// The rectangle starts at top + height with a negative height, so the projection's
			// vertical axis is flipped relative to the viewport.
			System.Drawing.Rectangle area = new System.Drawing.Rectangle(left + offsetX, top + height, width, -(height - offsetY));
			RendererState.SetViewport(new System.Drawing.Rectangle(0, 0, area.Width, -area.Height));
			RendererState.SetProjection(area);
			if (Selected)
			{
				// Selected bodies ignore combo colours: fixed red when flagged, fixed blue
				// otherwise.
				ColorPalette.SliderRenderer.DrawSegments(segments, null, Manager.CircleRadius * DisplayInfo.Playfield.GetScaleFactor(), comboIndex, flagged ? new Color(229, 44, 44) : new Color(49, 151, byte.MaxValue));
			}
			else
			{
				ColorPalette.SliderRenderer.DrawSegments(segments, null, Manager.CircleRadius * DisplayInfo.Playfield.GetScaleFactor(), comboIndex, colour);
			}
			FadeOverlay.Position = new Vector2(left + offsetX, top + offsetY);
			// Every sprite in HeadSprites shows the same rendered texture at the same offset.
			HeadSprites?.ForEach(delegate(Sprite sprite)
			{
				sprite.Position = FadeOverlay.Position;
				sprite.SetTexture(FadeOverlay.GetTexture());
			});
		}
		RendererState.Batching = previousState;
	}

	private static Texture AcquireTexture()
	{
		// The counter changes outside the lock, and an empty pool grows by one texture instead of
		// failing.
		texturesInUse++;
		lock (texturePool)
		{
			if (texturePool.Count == 0)
			{
				CreatePooledTexture();
			}
			return texturePool.Pop();
		}
	}

	private static void CreatePooledTexture()
	{
		// Size follows the current display area rounded up to powers of two, so textures made
		// before a resize keep the old size.
		Texture texture = new Texture(TextureSize.NextPowerOfTwo(DisplayInfo.Area.WidthPixels), TextureSize.NextPowerOfTwo(DisplayInfo.Area.HeightPixels));
		texture.DisplayName = StringTable.Get(-1423563611);
		texture.ClearContent();
		texturePool.Push(texture);
	}

	private static void ReleaseTexture(Texture texture)
	{
		// The counter drops even for a null texture, which is then not pushed.
		texturesInUse--;
		if (texture == null)
		{
			return;
		}
		lock (texturePool)
		{
			texturePool.Push(texture);
		}
	}

	internal void ClearCache()
	{
		if (FadeOverlay != null && FadeOverlay.GetTexture() != null)
		{
			ReleaseTexture(FadeOverlay.GetTexture());
			FadeOverlay.SetTexture(null);
		}
		drawnSegmentCount = 0;
		lastDrawProgress = 0f;
	}

	internal bool GetFlagged()
	{
		return flagged;
	}

	internal void SetFlagged(bool value)
	{
		if (value != flagged)
		{
			flagged = value;
			ClearCache();
		}
	}

	internal override void SetTint(Color color)
	{
		// Nothing happens without a display container or when the colour is unchanged; otherwise
		// every circle is tinted and the body is rendered again.
		if (DisplayContainer != null && color != Colour)
		{
			Head.SetTint(color);
			foreach (SliderRepeat repeat in Repeats)
			{
				repeat.SetTint(color);
			}
			ClearCache();
			Colour = color;
			// The ball takes the tint only if its texture Source is (TextureKind)1 or the skin
			// allows tinting, and SliderBallTint is on.
			if ((SliderBall.GetTexture().Source == (TextureKind)1 || ColorPalette.Current.AllowSliderBallTint) && (bool)ApiConstants.SliderBallTint)
			{
				SliderBall.InitialColour = color;
			}
			base.SetTint(color);
			SortSprites();
		}
	}

	internal override void ResetColor()
	{
		ClearCache();
		// Only unselected circles get their overlay reset to white.
		if (!Head.Selected)
		{
			Head.Overlay.InitialColour = Color.White;
			Head.ResetColor();
		}
		if (Repeats.Count > 0 && !Repeats[0].Selected)
		{
			Repeats[0].Overlay.InitialColour = Color.White;
			Repeats[0].ResetColor();
		}
	}

	internal override void ClearHitState()
	{
		flagged = false;
		ClearCache();
		// Every circle is deselected and cleared; the flag is cleared directly, without
		// SetFlagged's change check.
		GetAllHitObjects().ForEach(delegate(HitCircle circle)
		{
			circle.Selected = false;
			circle.ClearHitState();
		});
	}

	internal override void SetStartTime(int time)
	{
		UpdateStartTime(time, true);
	}

	internal void UpdateStartTime(int time, bool recalculate)
	{
		Head.SetStartTime(time);
		StartTime = time;
		if (recalculate)
		{
			Recalculate(true);
		}
		else
		{
			// Without a rebuild, EndTime collapses to the new start time until the next
			// Recalculate.
			EndTime = time;
		}
	}

	internal override void SetPosition(Vector2 newPosition, bool immediate = false)
	{
		// The offset must be taken before base.SetPosition changes Position.
		Vector2 offset = newPosition - Position;
		base.SetPosition(newPosition, immediate);
		for (int i = 0; i < ControlPoints.Count; i++)
		{
			ControlPoints[i] += offset;
		}
		if (CurvePoints != null)
		{
			for (int j = 0; j < CurvePoints.Count; j++)
			{
				CurvePoints[j].Start += offset;
				CurvePoints[j].End += offset;
			}
		}
		foreach (Sprite sprite in Sprites)
		{
			if (sprite.Field == Anchor.Gamefield)
			{
				sprite.InitialPosition += offset;
				sprite.Position += offset;
			}
			else
			{
				// Sprites not anchored to the game field are moved in screen units, so the offset
				// is scaled by the area ratio and screen scale.
				sprite.InitialPosition += offset * DisplayInfo.Area.GetRatio() * DisplayInfo.Playfield.GetScreenScale();
				sprite.Position += offset * DisplayInfo.Area.GetRatio() * DisplayInfo.Playfield.GetScreenScale();
			}
		}
		if (SliderBall != null)
		{
			// Only SliderBall's list is walked; the follow circle and arrows hold the same
			// movement objects and move with it.
			foreach (Transformation transformation in SliderBall.Transformations)
			{
				if (transformation.Type == AnimationType.Movement)
				{
					transformation.StartVector += offset;
					transformation.EndVector += offset;
				}
			}
		}
		Head?.SetPosition(newPosition, false);
		Repeats.ForEach(delegate(SliderRepeat repeat)
		{
			repeat.SetPosition(repeat.Position + offset, false);
		});
		// Both end positions move, the path end and the point where the ball finishes.
		EndPosition(EndPosition() + offset);
		SetEndPosition(GetEndPosition() + offset);
	}

	/// <summary>
	/// Finds the smallest span count whose end reaches endTime. Example: StartTime 1000, span 300 and
	/// end 1800 give 3.
	/// </summary>
	internal void FitRepeatsToEnd(int endTime)
	{
		int spanDuration = SpanDuration();
		if (spanDuration != 0 && endTime > StartTime && ControlPoints.Count >= 2)
		{
			int repeats = 1;
			int time = StartTime + spanDuration;
			while (time < endTime)
			{
				time += spanDuration;
				repeats++;
			}
			if (SpanCount != repeats)
			{
				SpanCount = repeats;
				Recalculate(true);
			}
			// Per-circle samples are always dropped here, even when SpanCount is unchanged;
			// FitRepeatsExtended resizes them instead.
			ResetSampleSets();
		}
	}

	internal void FitRepeatsExtended(int endTime)
	{
		int spanDuration = SpanDuration();
		if (spanDuration != 0 && endTime > StartTime)
		{
			int repeats = 1;
			// The first step covers one and a half spans, so an extra span is added only when the
			// end passes halfway into it. StartTime 1000, span 300 and end 1700 give 2, where
			// FitRepeatsToEnd gives 3.
			int time = StartTime + (int)((double)spanDuration * 1.5);
			while (time < endTime)
			{
				time += spanDuration;
				repeats++;
			}
			if (SpanCount != repeats)
			{
				SpanCount = repeats;
				Recalculate(true);
			}
			// Per-circle samples are resized to the new circle count instead of dropped.
			SyncSampleSets();
		}
	}

	internal void FinishCurve(bool finished, bool removeLast)
	{
		CurveType previousKind = CurveKind;
		// Forcing PerfectCurve lets three points build as an arc during editing; when finished,
		// CurveKind takes the kind actually built.
		CurveKind = CurveType.PerfectCurve;
		if (ControlPoints.Count > 1)
		{
			// Unfinished without a provisional point: the last point is dropped when removeLast is
			// set.
			if ((!HasTempPoint && !finished) & removeLast)
			{
				ControlPoints.RemoveAt(ControlPoints.Count - 1);
			}
			else if (HasTempPoint && CurvePoints != null)
			{
				HasTempPoint = false;
				pendingUndo = true;
			}
			else if (!removeLast && !HasTempPoint && ControlPoints[ControlPoints.Count - 1] != ControlPoints[ControlPoints.Count - 2])
			{
				// A copy of the last point is what the Bezier builder reads as a segment break
				// once more points follow.
				ControlPoints.Add(ControlPoints[ControlPoints.Count - 1]);
				HasTempPoint = false;
				pendingUndo = true;
			}
		}
		if (finished)
		{
			CurveKind = ComputedCurveKind;
		}
		IsDraggingEnd = !finished;
		// lastIndex and pendingUndo are read before Recalculate, which clears pendingUndo and may
		// remove the provisional point.
		int lastIndex = ControlPoints.Count - 1;
		bool recordUndo = pendingUndo;
		Recalculate(true);
		// An undo step is recorded only when a point was committed and the path has a positive
		// length.
		if (recordUndo && SpatialLength > 0.0)
		{
			Editor editor = Editor.Instance;
			UndoHistory undo = editor.History;
			undo.BeginChange((StepRefresh)0, UndoStepKind.ControlPointAdd, default(bool?));
			undo.AddToStep(this, lastIndex);
			undo.AddToStep(previousKind);
			editor.MarkChanged(true);
		}
	}

	internal void SetDragPoint(Vector2 point)
	{
		if (IsDraggingEnd)
		{
			CurveKind = CurveType.PerfectCurve;
			// The previous provisional point is removed only while it is still last and equals the
			// old drag point; the new one is appended by the next Recalculate, which Update
			// triggers while a drag point is pending.
			if (HasTempPoint && ControlPoints[ControlPoints.Count - 1] == dragPoint)
			{
				ControlPoints.RemoveAt(ControlPoints.Count - 1);
			}
			dragPoint = point;
			HasTempPoint = false;
			hasDragPoint = true;
		}
	}

	internal int ToTime(float distance)
	{
		// Example: 100 units at BeatLength 200 gives StartTime + 500.
		return (int)((double)StartTime + (double)distance / BeatLength * 1000.0);
	}

	internal Vector2 GetPositionAtCurrentTime()
	{
		return GetPositionAtTime(GameClock.CurrentTime);
	}

	public override Vector2 GetPositionAtTime(int time)
	{
		if (CurvePoints == null)
		{
			Recalculate(true);
		}
		if ((double)time < (double)StartTime || (double)time > (double)EndTime)
		{
			return base.GetPositionAtTime(time);
		}
		// Length() divided by SpanCount is treated as one span's time. Odd spans run backwards:
		// with 500 per span, 750 ms in gives 1.5, and 1.5 % 2 ≥ 1, so 1 − 0.5 = 0.5 of
		// SpatialLength.
		float progress = (float)(time - StartTime) / ((float)Length() / (float)SpanCount);
		progress = ((!(progress % 2f >= 1f)) ? (progress % 1f) : (1f - progress % 1f));
		float distance = (float)(SpatialLength * (double)progress);
		return GetPositionAtDistance(distance);
	}

	/// <summary>
	/// Returns absolute curve coordinates, unlike PositionAtProgress; without a curve it returns
	/// Position.
	/// </summary>
	internal Vector2 GetPositionAtDistance(float distance)
	{
		if (CurvePoints == null || CumulativeLengths == null)
		{
			Recalculate(true);
		}
		if (CurvePoints == null || CumulativeLengths == null || CurvePoints.Count == 0 || CumulativeLengths.Count == 0)
		{
			return Position;
		}
		if ((double)distance == 0.0)
		{
			return CurvePoints[0].Start;
		}
		double fullLength = CumulativeLengths[CumulativeLengths.Count - 1];
		if ((double)distance >= fullLength)
		{
			return CurvePoints[CurvePoints.Count - 1].End;
		}
		// CumulativeLengths 10, 20, 30 and distance 15 give ~1 from BinarySearch, so segment 1 is
		// used, halfway from 10 to 20. An exact hit such as 10 gives index 0 and its End.
		int index = CumulativeLengths.BinarySearch(distance);
		if (index < 0)
		{
			index = Math.Min(~index, CumulativeLengths.Count - 1);
		}
		double segmentEnd = CumulativeLengths[index];
		double segmentStart = ((index == 0) ? 0.0 : CumulativeLengths[index - 1]);
		Vector2 result = CurvePoints[index].Start;
		if (segmentEnd != segmentStart)
		{
			result += (CurvePoints[index].End - CurvePoints[index].Start) * (float)(((double)distance - segmentStart) / (segmentEnd - segmentStart));
		}
		return result;
	}

	internal bool HasOverlap()
	{
		if (CurvePoints == null || CumulativeLengths == null)
		{
			return false;
		}
		float radius = Manager.CircleRadius;
		float lookBehind = Manager.CircleRadius * 4f;
		for (int i = 0; i < CurvePoints.Count; i++)
		{
			Vector2 end = CurvePoints[i].End;
			// limit is the last segment whose cumulative length lies more than four radii of path
			// behind segment i, or -1 when there is none.
			int limit = CumulativeLengths.FindLastIndex((double length) => length < CumulativeLengths[i] - (double)lookBehind);
			int lowest = Math.Max(0, limit);
			int j;
			for (j = i; j >= lowest; j--)
			{
				if (Vector2.Distance(end, CurvePoints[j].Start) >= radius)
				{
					break;
				}
			}
			// True only when the walk ran out without a break, that is, every segment start from i
			// back to limit lies within one radius of segment i's end: more than four radii of
			// path fold into one circle. A limit of -1 never matches.
			if (j + 1 == limit)
			{
				return true;
			}
		}
		return false;
	}

	[SpecialName]
	internal override Vector2 EndPosition()
	{
		return endPosition;
	}

	[SpecialName]
	internal override void EndPosition(Vector2 value)
	{
		endPosition = value;
	}

	internal virtual bool IsHeadFinished()
	{
		return Head.IsHit;
	}

	internal virtual HitResult ComputeHitResult()
	{
		if (InputManager.LeftPressed || InputManager.RightPressed)
		{
			// Records which button was held when the head was judged, so CheckHit tracks that same
			// button.
			trackingButtons = (InputManager.LeftPressed ? MouseButtons.Left : (InputManager.RightPressed ? MouseButtons.Right : InputState.CurrentButtons));
		}
		return Head.GetHitResult();
	}

	internal override HitResult GetHitResult()
	{
		IsHit = true;
		StopSounds();
		if ((int)Head.Result > 0)
		{
			HitTicks++;
		}
		// The denominator counts the head as one extra entry. Head hit and 3 of 4 entries hit give
		// 4 / 5 = 0.8, which is Hit100.
		double ratio = (double)HitTicks / (double)(TickTimes.Count + 1);
		if (ratio > 0.0)
		{
			PlayHitSound();
		}
		// When CurrentScore?.Replay is set, the head's own result also limits the slider result.
		if (GameContext2.CurrentScore?.Replay != null)
		{
			if (ratio == 1.0 && Head.Result == HitResult.Hit300)
			{
				return HitResult.Hit300;
			}
			if (ratio >= 0.5 && (int)Head.Result >= 512)
			{
				return HitResult.Hit100;
			}
			if (ratio > 0.0)
			{
				return HitResult.Hit50;
			}
		}
		else
		{
			if (ratio == 1.0)
			{
				return HitResult.Hit300;
			}
			if (ratio >= 0.5)
			{
				return HitResult.Hit100;
			}
			if (ratio > 0.0)
			{
				return HitResult.Hit50;
			}
		}
		return (HitResult)(-131072);
	}

	internal override void PlayHitSound()
	{
		// Index 0 in the first half of Length(), otherwise the last HitSounds index. With
		// HitSounds empty this gives -1, which GetSampleInfo treats as the end.
		PlayTickSound(false, (GameClock.CurrentTime > StartTime + Length() / 2) ? (HitSounds.Count - 1) : 0);
	}

	[SpecialName]
	protected override float GetPan()
	{
		// Maps X across the 512-unit field to -0.4 to 0.4: X 384 gives (0.75 − 0.5) · 0.8 = 0.2.
		return (SliderBall.Position.X / 512f - 0.5f) * 0.8f;
	}

	private static bool IsSnakingEnabled()
	{
		if ((bool)ApiConstants.SnakingSliders)
		{
			if (DisplayInfo.Mode != osu.OsuModes.Edit)
			{
				return true;
			}
			return (bool)ApiConstants.SnakingSlidersInEditor;
		}
		return false;
	}

	internal void PlayTickSound(bool isTick, int index)
	{
		if (GameClock.CurrentTime <= EndTime)
		{
			PlayHitSounds();
		}
		if (isTick)
		{
			// The tick samples read the timing point 2 ms after the tick; a SampleSet or
			// AdditionSet of 0 is replaced by the point's set.
			TimingPoint controlPoint = Manager.Data.GetPointAt(TickTimes[index] + 2);
			SampleSet sampleSet = (((int)SampleSet == 0) ? controlPoint.SampleSet : SampleSet);
			GameClock.PlaySliderTick(new SampleInfo(HitSoundFlags, sampleSet, controlPoint.SampleType, controlPoint.Volume, ((int)AdditionSet == 0) ? sampleSet : AdditionSet), GetPan());
		}
		else
		{
			SampleInfo sampleInfo = GetSampleInfo(index);
			ItemSettings.OnSamplePlayed(sampleInfo);
			GameClock.PlayHitSound(sampleInfo, GetPan(), true);
		}
	}

	internal SampleInfo GetSampleInfo(int index)
	{
		TimingPoint controlPoint = null;
		HitSoundSet hitSound;
		SampleSet sampleSet;
		SampleSet additionSet;
		if (index == 0)
		{
			controlPoint = Manager.Data.GetPointAt(StartTime + 5);
			if (usesDefaultSamples)
			{
				hitSound = HitSoundFlags;
				sampleSet = SampleSet;
				additionSet = AdditionSet;
			}
			else
			{
				hitSound = ((HitSounds.Count != 0) ? HitSounds[0] : HitSoundFlags);
				// From Version 14, a stored None is used as is and later resolved from the control
				// point.
				sampleSet = ((NormalSamples.Count != 0 && (Manager.Data.Version >= 14 || NormalSamples[0] != SampleSet.None)) ? NormalSamples[0] : SampleSet);
				additionSet = ((AdditionSamples.Count != 0) ? AdditionSamples[0] : AdditionSet);
			}
		}
		else
		{
			// Index 0 is the head, index -1 or SpanCount and above is the end, and others are
			// RepeatStartTimes[index - 1]. Each looks up the control point 5 ms later.
			controlPoint = ((index >= SpanCount || index == -1) ? Manager.Data.GetPointAt(EndTime + 5) : Manager.Data.GetPointAt(RepeatStartTimes[index - 1] + 5));
			if (usesDefaultSamples)
			{
				hitSound = HitSoundFlags;
				sampleSet = SampleSet;
				additionSet = AdditionSet;
			}
			else
			{
				hitSound = ((index >= HitSounds.Count) ? HitSoundFlags : HitSounds[index]);
				sampleSet = ((index >= NormalSamples.Count) ? SampleSet : NormalSamples[index]);
				additionSet = ((index >= AdditionSamples.Count) ? AdditionSet : AdditionSamples[index]);
			}
		}
		SampleSet resolvedSet;
		CustomSampleSet sampleType;
		int volume;
		if (controlPoint != null)
		{
			// A sample set of 0 takes the timing point's set; without a timing point it becomes
			// Normal with the default type and volume 100.
			if ((int)sampleSet == 0)
			{
				sampleSet = controlPoint.SampleSet;
			}
			resolvedSet = sampleSet;
			sampleType = controlPoint.SampleType;
			volume = controlPoint.Volume;
		}
		else
		{
			if ((int)sampleSet == 0)
			{
				sampleSet = SampleSet.Normal;
			}
			resolvedSet = sampleSet;
			sampleType = CustomSampleSet.Default;
			volume = 100;
		}
		if ((int)additionSet == 0)
		{
			// An unset addition set follows the resolved normal set.
			additionSet = resolvedSet;
		}
		return SampleInfo.Create(hitSound, resolvedSet, sampleType, volume, additionSet);
	}

	internal void PlayHitSounds()
	{
		SampleSet sampleSet = SampleSet.None;
		SampleSet additionSet = SampleSet.None;
		// Before Version 14, both sets are passed as None.
		if (Manager.Data.Version >= 14)
		{
			sampleSet = SampleSet;
			additionSet = AdditionSet;
		}
		GameClock.PlaySlideSound(HitSoundFlags, sampleSet, additionSet, ColorPalette.Current.LayeredHitSounds, GetPan() * 0.4f);
	}

	internal override void StopSounds()
	{
		GameClock.StopSlideSound();
	}

	internal void StartSnaking()
	{
		trackingStartTime = GameClock.CurrentTime;
		FollowCircle.Transformations.RemoveAll((Transformation t) => t.Type != AnimationType.Movement);
		// In edit mode the effects start at StartTime; in play they start at the current time, but
		// not before StartTime.
		int start = ((DisplayInfo.Mode == osu.OsuModes.Edit) ? StartTime : Math.Max(GameClock.CurrentTime, StartTime));
		FollowCircle.Transformations.Add(new Transformation(AnimationType.Fade, 0f, 1f, start, Math.Min(EndTime, start + 60), EasingType.None));
		FollowCircle.Transformations.Add(new Transformation(AnimationType.Scale, 0.5f, 1f, start, Math.Min(EndTime, start + 180), EasingType.FadeIn));
		FollowCircle.Transformations.Add(new Transformation(AnimationType.Fade, 1f, 0f, EndTime, EndTime + 200, EasingType.FadeOut));
		FollowCircle.Transformations.Add(new Transformation(AnimationType.Scale, 1f, 0.8f, EndTime, EndTime + 200, EasingType.FadeIn));
		int count = TickTimes.Count;
		int maxPulse = 200;
		// Pulses use the gap between the first two entries, capped at 200 ms. A gap of 100 gives a
		// shrink from 1.1 to 1.05 over 100 ms after each entry except the last.
		int pulse = ((count > 1) ? Math.Min(maxPulse, TickTimes[1] - TickTimes[0]) : maxPulse);
		float pulseScale = 1.1f - (float)pulse / (float)maxPulse * 0.1f;
		if (count > 0)
		{
			foreach (int tickTime in TickTimes.GetRange(0, count - 1))
			{
				FollowCircle.Transformations.Add(new Transformation(AnimationType.Scale, 1.1f, pulseScale, tickTime, Math.Min(EndTime, tickTime + pulse), EasingType.None));
			}
		}
		Repeats.ForEach(delegate(SliderRepeat repeat)
		{
			repeat.__n107b6af02df5eb901f328c33(true);
		});
		IsSnaking = true;
	}

	internal void StopSnaking()
	{
		if (IsSnaking)
		{
			FollowCircle.Transformations.RemoveAll((Transformation t) => t.Type != AnimationType.Movement);
			// The follow circle fades and grows over the 100 ms before the next tick, or before
			// EndTime.
			int nextTick = EndTime;
			foreach (int tickTime in TickTimes)
			{
				if (tickTime > GameClock.CurrentTime)
				{
					nextTick = tickTime;
					break;
				}
			}
			FollowCircle.Transformations.Add(new Transformation(AnimationType.Fade, 1f, 0f, nextTick - 100, nextTick, EasingType.None));
			FollowCircle.Transformations.Add(new Transformation(AnimationType.Scale, 1f, 2f, nextTick - 100, nextTick, EasingType.None));
			// Repeats are reset only while IsHit is false.
			if (!IsHit)
			{
				Repeats.ForEach(delegate(SliderRepeat repeat)
				{
					repeat.Reset();
				});
			}
			IsSnaking = false;
		}
	}

	internal override HitResult CheckHit(Vector2 cursor)
	{
		if (IsHit || GameClock.CurrentTime < StartTime)
		{
			return HitResult.None;
		}
		bool following = false;
		bool pressed = false;
		// A press counts as fresh unless both buttons are held with PreviousButtons equal to CurrentButtons.
		bool freshPress = InputState.ButtonHeld && (InputState.HeldButtons != (MouseButtons.Left | MouseButtons.Right) || InputState.PreviousButtons != InputState.CurrentButtons);
		if (InputState.ButtonHeld)
		{
			// A new tracking button is taken when none is tracked, or on a fresh press while both
			// buttons are not held.
			if ((int)trackingButtons == 0 || (InputState.CurrentButtons != (MouseButtons.Left | MouseButtons.Right) && freshPress))
			{
				trackingButtons = (InputManager.LeftPressed ? MouseButtons.Left : (InputManager.RightPressed ? MouseButtons.Right : InputState.CurrentButtons));
				pressed = true;
			}
			else if (((int)InputState.CurrentButtons & (int)trackingButtons) > 0)
			{
				pressed = true;
			}
		}
		else
		{
			trackingButtons = MouseButtons.None;
		}
		pressed |= freshPress || GameContext2.AssistedInput;
		if (pressed)
		{
			// The radius to stay following is 2.4 times the one needed to start, so small drift
			// does not end following.
			float radius = (IsSnaking ? ((float)Manager.CircleRadius * 2.4f) : ((float)Manager.CircleRadius));
			// With a tablet (TabletInput) without HasOwnTiming(), the ball is tested TabletOffset ms in the past.
			int time = GameClock.CurrentTime - ((InputManager.InputDevice is TabletInput && !InputManager.HasOwnTiming()) ? ((int)ApiConstants.TabletOffset) : 0);
			Transformation current = SliderBall.Transformations.Find((Transformation t) => t.StartTime <= time && t.EndTime >= time);
			// After the last movement has ended, the ball stays where that movement ended.
			if (current == null && time > SliderBall.Transformations[SliderBall.Transformations.Count - 1].EndTime)
			{
				current = SliderBall.Transformations[SliderBall.Transformations.Count - 1];
			}
			// The tablet offset can move the test time before StartTime just after the slider
			// starts; the first movement is then used.
			if (InputManager.InputDevice is TabletInput && !InputManager.HasOwnTiming() && current == null && time < StartTime && GameClock.CurrentTime >= StartTime)
			{
				current = SliderBall.Transformations[0];
			}
			if (current != null)
			{
				// Linear position within the movement: halfway through its time gives the midpoint
				// of StartVector and EndVector.
				Vector2 ballPosition = ((current.EndTime != current.StartTime) ? (current.StartVector + (current.EndVector - current.StartVector) * (1f - (float)(current.EndTime - time) / (float)(current.EndTime - current.StartTime))) : current.EndVector);
				following = Vector2.DistanceSquared(DisplayInfo.Playfield.ToPlayfield(cursor), ballPosition) < radius * radius;
			}
		}
		if (following && !IsSnaking)
		{
			StartSnaking();
		}
		HitResult result = HitResult.None;
		int passed;
		// passed counts entries whose time has been reached.
		for (passed = 0; passed < TickTimes.Count && TickTimes[passed] <= GameClock.CurrentTime; passed++)
		{
		}
		// When fewer entries have passed than were judged and WentBack() holds, the counts are rebuilt
		// from tickHits. Following resumes only if the last judged entry was hit.
		if (passed < HitTicks + missedTicks && GameClock.WentBack())
		{
			HitTicks = 0;
			missedTicks = 0;
			bool lastHit = true;
			for (int j = 0; j < passed; j++)
			{
				if (tickHits[j])
				{
					HitTicks++;
					lastHit = true;
					continue;
				}
				missedTicks++;
				lastHit = false;
			}
			if (lastHit)
			{
				StartSnaking();
			}
			else
			{
				StopSnaking();
			}
		}
		else if (HitTicks + missedTicks < passed)
		{
			// At most one entry is judged per call, in order, using the running total as its
			// index.
			int tickIndex = HitTicks + missedTicks;
			if (following && trackingStartTime <= TickTimes[tickIndex])
			{
				HitTicks++;
				tickHits[tickIndex] = true;
				if (TickTimes.Count == tickIndex + 1)
				{
					result = (HitResult)128;
				}
				else if ((tickIndex + 1) % (TickTimes.Count / SpanCount) == 0)
				{
					result = HitResult.SliderRepeat;
				}
				else
				{
					result = HitResult.SliderTick;
				}
			}
			else
			{
				missedTicks++;
				tickHits[tickIndex] = false;
				if (HitTicks + missedTicks == TickTimes.Count)
				{
					result = (HitResult)(-524288);
				}
				else
				{
					result = (HitResult)(-262144);
				}
			}
		}
		// Once all entries are judged, following is left on for the follow circle's end fade.
		if (!following && IsSnaking && HitTicks + missedTicks < TickTimes.Count)
		{
			StopSnaking();
		}
		return result;
	}

	internal void EnsureSampleSets()
	{
		if (usesDefaultSamples)
		{
			// One entry per circle, SpanCount + 1 in all, each copying the current defaults so
			// nothing sounds different at first.
			for (int i = 0; i < SpanCount + 1; i++)
			{
				HitSounds.Add(HitSoundFlags);
				NormalSamples.Add(SampleSet);
				AdditionSamples.Add(AdditionSet);
			}
			usesDefaultSamples = false;
		}
	}

	internal void ResetSampleSets()
	{
		usesDefaultSamples = true;
		// Also sets SampleSet and AdditionSet to None, not only the per-circle lists.
		SampleSet = SampleSet.None;
		AdditionSet = SampleSet.None;
		HitSounds.Clear();
		NormalSamples.Clear();
		AdditionSamples.Clear();
	}

	internal void SyncSampleSets()
	{
		if (usesDefaultSamples)
		{
			return;
		}
		// The lists are grown or shrunk from the end to match GetAllHitObjects().Count; new
		// entries copy the current defaults.
		int difference = GetAllHitObjects().Count - NormalSamples.Count;
		if (difference > 0)
		{
			for (int i = 0; i < difference; i++)
			{
				HitSounds.Add(HitSoundFlags);
				NormalSamples.Add(SampleSet);
				AdditionSamples.Add(AdditionSet);
			}
		}
		else if (difference < 0)
		{
			difference *= -1;
			for (int j = 0; j < difference; j++)
			{
				HitSounds.RemoveAt(HitSounds.Count - 1);
				NormalSamples.RemoveAt(NormalSamples.Count - 1);
				AdditionSamples.RemoveAt(AdditionSamples.Count - 1);
			}
		}
		// When both sets are None and every entry equals the defaults, the per-circle lists are
		// dropped and default samples are used again.
		if (SampleSet == SampleSet.None && AdditionSet == SampleSet.None)
		{
			for (int k = 0; k < NormalSamples.Count; k++)
			{
				if (HitSounds[k] != HitSoundFlags || NormalSamples[k] != SampleSet || AdditionSamples[k] != AdditionSet)
				{
					return;
				}
			}
			ResetSampleSets();
		}
	}

	internal void MoveControlPoint(Vector2 point, int index)
	{
		Vector2 previous = ControlPoints[index];
		// A repeated neighbour moves with the point, so a Bezier segment break stays a repeated
		// pair.
		if (index < ControlPoints.Count - 1 && ControlPoints[index + 1] == ControlPoints[index])
		{
			ControlPoints[index + 1] = point;
		}
		else if (index > 0 && ControlPoints[index - 1] == ControlPoints[index])
		{
			ControlPoints[index - 1] = point;
		}
		ControlPoints[index] = point;
		if (index == 0)
		{
			Position = (BasePosition = point);
			Head.SetPosition(point, false);
		}
		// SpatialLength 0 makes Recalculate derive the length from the new path.
		SpatialLength = 0.0;
		Recalculate(true);
		// A move that leaves SpatialLength at 0 is undone, and the path is rebuilt from the old point.
		if (SpatialLength == 0.0)
		{
			ControlPoints[index] = previous;
			if (index == 0)
			{
				Position = (BasePosition = previous);
				Head.SetPosition(previous, false);
			}
			SpatialLength = 0.0;
			Recalculate(true);
		}
		if (index >= 0 && Repeats.Count > 0)
		{
			Repeats[0].ClearHitState();
		}
	}

	internal void InsertControlPoint(int index, Vector2 point)
	{
		CurveType previousKind = CurveKind;
		CurveKind = CurveType.PerfectCurve;
		ControlPoints.Insert(index, point);
		// Setting SpatialLength to 0 makes Recalculate derive the length anew.
		SpatialLength = 0.0;
		Recalculate(true);
		// The undo step is recorded after the rebuild, with the insert index and the kind before
		// CurveKind was forced to PerfectCurve.
		Editor.Instance.History.BeginChange((StepRefresh)0, UndoStepKind.ControlPointAdd, default(bool?));
		Editor.Instance.History.AddToStep(this, index);
		Editor.Instance.History.AddToStep(previousKind);
		Editor.Instance.MarkChanged(true);
	}

	internal void ReverseCurve()
	{
		if (CurveKind == CurveType.PerfectCurve && ControlPoints.Count == 3)
		{
			Vector2 arcStart = ControlPoints[0];
			Vector2 arcMiddle = ControlPoints[1];
			Vector2 arcEnd = ControlPoints[2];
			if (!CurveMath.AreCollinear(arcStart, arcMiddle, arcEnd))
			{
				CurveMath.CircleThrough(arcStart, arcMiddle, arcEnd, out var centre, out var radius, out var startAngle, out var endAngle);
				// The arc runs clockwise when startAngle is above endAngle.
				bool clockwise = startAngle > endAngle;
				double angle = CurveMath.AngleOf(EndPosition(), centre);
				// The end's angle is raised to at least startAngle, then lowered by a full turn
				// for clockwise arcs, so the new arc runs the other way over the same span.
				while (angle < startAngle)
				{
					angle += Math.PI * 2.0;
				}
				if (clockwise)
				{
					angle -= Math.PI * 2.0;
				}
				Vector2 newStart = CurveMath.PointOnCircle(centre, radius, angle);
				SetPosition(newStart, false);
				ControlPoints[0] = newStart;
				// New middle point halfway between the new start angle and the old start angle;
				// the new end is the old start.
				ControlPoints[1] = CurveMath.PointOnCircle(centre, radius, (angle + startAngle) * 0.5);
				ControlPoints[2] = CurveMath.PointOnCircle(centre, radius, startAngle);
				Recalculate(true);
				return;
			}
		}
		List<Vector2> list = new List<Vector2>(ControlPoints);
		list.Reverse();
		// When the untrimmed path differs from SpatialLength by 1 or more, the reversed slider
		// starts at the trimmed end, EndPosition, rather than at the last control point.
		if (PathLength + 1.0 <= SpatialLength || PathLength - 1.0 >= SpatialLength)
		{
			list[0] = EndPosition();
		}
		SetPosition(list[0], false);
		ControlPoints = list;
		Recalculate(true);
	}

	private bool IsTickAtLastIndex(Sprite sprite)
	{
		// Matches the tick sprite whose TagNumeric, set by Recalculate, equals the time of the
		// entry at lastTickIndex.
		return sprite.TagNumeric == TickTimes[lastTickIndex];
	}
}
