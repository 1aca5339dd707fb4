/*
 * Holds a license end time and a warning flag. An end year at or past a far-future cutoff counts
 * as permanent, and subscribing is allowed once the license has expired or while the warning is
 * on.
 */
using System;

public struct HA_ModuleGroupLicense
{
    public DateTime End;
    public bool DoShowSubscriptionEndWarining;

    public bool HasPermanentLicense() { return End.Year >= 2100; }

    public bool UserCanSubscribeToGroup() { return End < DateTime.Now || DoShowSubscriptionEndWarining; }

    public HA_ModuleGroupLicense(DateTime _End, bool _DoShowSubscriptionEndWarining)
    {
        End = _End;
        DoShowSubscriptionEndWarining = _DoShowSubscriptionEndWarining;
    }
}
