/*
 * Builds a clickable button sprite and a centred, bold, bordered text label at the same position,
 * and collects both in children for the caller to add to a scene. Only a button with non-empty
 * text responds to clicks. A click on the sprite goes through OnClicked, which re-raises it to the
 * subscribers of clicked. Those handlers are added and removed with compare-exchange loops, so
 * concurrent subscriptions do not overwrite each other.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using osu;
using osu.Graphics;
using osu.Graphics.Sprites;
using OpenTK.Graphics;
using Microsoft.Xna.Framework;

internal class LabeledButton
{
	internal Sprite Button;
	internal TextSprite Label;
	internal object Tag;
	private EventHandler clicked;
	internal bool IsHighlighted;
	internal List<Sprite> children = new List<Sprite>();
	internal LabeledButton(string text, object tag, Microsoft.Xna.Framework.Vector2 position, float depth, bool extraEffect, bool alternateSource, Transformation transformation, float scale = 1f)
	{
		// Both branches load the same texture key; alternateSource only changes which TextureKind
		// is searched.
		this.Button = new Sprite(alternateSource ? TextureLoader.Load(StringTable.Get(-1423566431), TextureKind.All, null) : TextureLoader.Load(StringTable.Get(-1423566431), TextureKind.Osu, null), Anchor.TopLeft, Origins.TopLeft, Alignment.Default, position, depth, true, transformation.StartColour, null);
		if (extraEffect)
		{
			this.Button.SetFlipHorizontal(true);
		}
		this.Button.HoverEffect = transformation;
		this.Button.AddHoverHandler(delegate(object sender, EventArgs e)
		{
			GameClock.PlaySound(null, StringTable.Get(-1423599516), 1f, false);
		});
		this.Button.OriginPosition = new Microsoft.Xna.Framework.Vector2(70f, 12f);
		this.Button.Tag = this;
		// With a null tag, Tag refers to this button.
		this.Tag = (tag ?? this);
		// Truncated to an int, so scale 1 allows 13 characters and scale 2 allows 6 (13 / 2 =
		// 6.5).
		int maxLength = (int)(13f / scale);
		if (!string.IsNullOrEmpty(text))
		{
			// A longer string is cut to maxLength characters and a suffix is appended, so the
			// result is longer than maxLength.
			text = ((text.Length <= maxLength) ? text : (text.Remove(maxLength) + StringTable.Get(-1423566451)));
			this.Button.HandleInput = true;
			this.Button.AddClickHandler(new EventHandler(this.OnClicked));
		}
		else
		{
			// With empty text no click handler is attached and the sprite gets this fixed tint.
			this.Button.InitialColour = new Microsoft.Xna.Framework.Graphics.Color(160, 8, 42);
		}
		// The small depth offset keeps the label on its own layer relative to the button.
		this.Label = new TextSprite(text, 12f * scale, position, new Microsoft.Xna.Framework.Vector2(82f, 12f) * scale, depth + 0.0001f, true, Microsoft.Xna.Framework.Graphics.Color.White, false);
		this.Label.SetBold(true);
		this.Label.SetBorder(true);
		this.Label.Origin = Origins.Centre;
		this.Label.TextAlignment = ListAlignment.Centre;
		this.children.Add(this.Button);
		this.children.Add(this.Label);
	}
	internal void AddClickHandler(EventHandler handler)
	{
		EventHandler eventHandler = this.clicked;
		EventHandler value2;
		// Retries when another thread changed clicked between the read and the swap.
		do
		{
			EventHandler value;
			value2 = value = eventHandler;
			value = (EventHandler)Delegate.Combine(value, handler);
			eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.clicked, value, value2);
		}
		while (eventHandler != value2);
	}
	internal void RemoveClickHandler(EventHandler handler)
	{
		EventHandler eventHandler = this.clicked;
		EventHandler value2;
		do
		{
			EventHandler value;
			value2 = value = eventHandler;
			value = (EventHandler)Delegate.Remove(value, handler);
			eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.clicked, value, value2);
		}
		while (eventHandler != value2);
	}
	protected void OnClicked(object sender, System.EventArgs e)
	{
		if (this.clicked != null)
		{
			// The sender is the LabeledButton, not the sprite, and the event args are always null.
			this.clicked(this, null);
		}
	}
}
