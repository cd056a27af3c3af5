/*
 * Data contracts for the server's JSON replies: a start reply carrying manifest, download, trial
 * and licence fields, and a manifest with version, hash and size. Serial is kept out of
 * serialization. SetupException pairs a user-facing message with an error kind and optional
 * technical detail, so callers can sort failures by kind.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Ixdavo.Setup
{
    [DataContract]
    public sealed class StartResponse
    {
        [DataMember(Name = "manifest")]  public string Manifest;
        [DataMember(Name = "manifest2")] public string Manifest2;
        [DataMember(Name = "download")]  public string Download;
        [DataMember(Name = "downloads")] public string[] Downloads;
        [DataMember(Name = "serverUrl")] public string ServerUrl;
        [DataMember(Name = "trialDays")] public int TrialDays;
        [DataMember(Name = "trial")] public bool Trial;
        [DataMember(Name = "trialStarted")] public string TrialStarted;
        /// <summary>
        /// Nullable so a reply without trialDaysLeft stays null instead of reading as zero days
        /// left.
        /// </summary>
        [DataMember(Name = "trialDaysLeft")] public int? TrialDaysLeft;
        [DataMember(Name = "trialLicense")] public string TrialLicense;
        [DataMember(Name = "trialUsed")] public string TrialUsed;
        [DataMember(Name = "license")]   public string License;
        [DataMember(Name = "token")]     public string Token;
        [DataMember(Name = "edition")]   public string Edition;
        [DataMember(Name = "expires")]   public string Expires;
        [DataMember(Name = "error")]     public string Error;

        /// <summary>This device's identifier. Not read from the server's reply.</summary>
        [IgnoreDataMember]
        public string Serial;

        /// <summary>The URLs to try, in order: the `downloads` mirrors when present,
        /// otherwise the single `download` field.</summary>
        public IList<string> DownloadUrls()
        {
            // A null or empty downloads array falls back to a one-element array holding download,
            // which may itself be null; the list returned by SetupEngine.Mirrors is passed through
            // unchanged.
            return SetupEngine.Mirrors(Downloads != null && Downloads.Length > 0 ? Downloads : new[] { Download });
        }
    }

    [DataContract]
    public sealed class Manifest
    {
        [DataMember(Name = "version")] public string Version;
        [DataMember(Name = "sha256")]  public string Sha256;
        [DataMember(Name = "size")]    public long   Size;
        [DataMember(Name = "notes")]   public string Notes;
        [DataMember(Name = "expires")] public string Expires;
    }

    public enum SetupErrorKind
    {
        /// <summary>
        /// Other is listed first, so it is the zero value that default(SetupErrorKind) yields.
        /// </summary>
        Other, Network, Server, Download
    }

    public sealed class SetupException : Exception
    {
        /// <summary>
        /// Kind defaults to Other and Tech to null, so a message alone is enough to construct one.
        /// </summary>
        public SetupException(string message, SetupErrorKind kind = SetupErrorKind.Other, string tech = null)
            : base(message) { Kind = kind; Tech = tech; }
        public SetupErrorKind Kind { get; }
        /// <summary>Technical detail; may be null.</summary>
        public string Tech { get; }
    }
}
