/*
 * Holds a banner's image and link, read from JSON under lowercase keys, and an optional time
 * window that IsCurrent checks against the current UTC time.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public sealed class Banner
{
    [JsonProperty("begins")]
    public DateTimeOffset? Begins
    {
        get
        {
            return begins;
        }
        set
        {
            begins = value;
        }
    }

    [JsonProperty("expires")]
    public DateTimeOffset? Expires
    {
        get
        {
            return expires;
        }
        set
        {
            expires = value;
        }
    }

    [JsonProperty("image")]
    public string Image
    {
        get
        {
            return image;
        }
        set
        {
            image = value;
        }
    }

    [JsonProperty("url")]
    public string Url
    {
        get
        {
            return url;
        }
        set
        {
            url = value;
        }
    }

    public bool IsCurrent
    {
        get
        {
            DateTimeOffset? start = this.Begins;
            // A Begins at or after now means the banner has not started yet; a start equal to now
            // also counts as not started.
            if (start.HasValue && !(start.GetValueOrDefault() < DateTimeOffset.UtcNow))
            {
                return false;
            }
            DateTimeOffset? end = this.Expires;
            // Without Expires the banner stays current once begun. With it, the expiry instant
            // itself already counts as expired.
            if (end.HasValue)
            {
                return end.GetValueOrDefault() > DateTimeOffset.UtcNow;
            }
            return true;
        }
    }

    private DateTimeOffset? begins;
    private DateTimeOffset? expires;
    /// <summary>
    /// Image and Url start as empty strings and stay so unless a value is assigned.
    /// </summary>
    private string image = string.Empty;
    private string url = string.Empty;
}
