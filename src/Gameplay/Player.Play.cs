using System.Globalization;

/// <summary>The play's checks of its score between frames, and its HUD figures.</summary>
internal partial class Player
{
    /// <summary>The play in progress; null between plays.</summary>
    internal static Player Current;

    internal readonly ScoreBoard ScoreBoard = new ScoreBoard();
    internal Texture ParticleTexture = TextureLoader.Load("star2", TextureKind.Skin, null);
    internal int FrameCount { get; set; }
    internal int LastCheckTime { get; set; }
    /// <summary>The score's checksum as the last frame left it, and twice its value.</summary>
    internal string ExpectedChecksum;
    internal long ChecksumValue;
    internal CheckStatus CheckState = CheckStatus.None;
    internal bool IsClean { get; set; } = true;
    internal bool ChecksScheduled;

    /// <summary>A checksum of the score's figures.</summary>
    internal string GetChecksum()
    {
        ScoreBase s = Screen.score;
        long sum = s.count300 * 3L + s.count100 * 5L + s.count50 * 7L + s.countMiss * 11L + s.maxCombo * 13L + (long)s.RawScore;
        return sum.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>The end of a frame: the score as it stands is what the next frame expects.</summary>
    internal void EndUpdate()
    {
        ExpectedChecksum = GetChecksum();
        ChecksumValue = long.Parse(ExpectedChecksum) * 2;
        if (CheckState == CheckStatus.None)
            CheckState = CheckStatus.Checking;
    }

    /// <summary>Checks the score once more: a score that agrees with itself passes the checks.</summary>
    internal void RunIntegrityCheck()
    {
        if (GetChecksum() == ExpectedChecksum)
            CheckState = CheckStatus.Passed;
    }

    /// <summary>Brings the flashlight's layer back.</summary>
    internal void Refresh()
    {
        if (Screen.flashlightContainer != null && Screen.flashlightSprite != null && Screen.flashlightContainer.SpriteList.Count == 0)
            Screen.flashlightContainer.Add(Screen.flashlightSprite);
    }

    internal void UpdateHealthBar(bool happy) { }
}

/// <summary>Where the checks of a play's score stand.</summary>
internal enum CheckStatus
{
    None,
    Checking,
    Passed
}

/// <summary>The board of scores beside a play: with no one else playing, only the player's own entry.</summary>
internal sealed class ScoreBoard
{
    internal sealed class Entry
    {
        internal Sprite Sprite;
    }

    internal sealed class Team
    {
        internal int PlayerCount;
    }

    /// <summary>The player's own entry; null while the board is not shown.</summary>
    internal Entry OwnEntry;
    /// <summary>The board shows two teams.</summary>
    internal bool ShowsTeams;
    internal readonly Team FirstTeam = new Team();
    internal readonly Team SecondTeam = new Team();
}
