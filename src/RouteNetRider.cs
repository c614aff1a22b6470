using System;
using MPCommon.Messages;
using UnityEngine;

/// <summary>
/// A rider of another device in an online ride; its position comes from the network.
/// </summary>
public class RouteNetRider : Rider, IRouteRider
{
    private DateTime lastUpdate = DateTime.UtcNow;

    public RouteNetRider(int userId) {
        UserID = userId;
    }

    public int UserID { get; private set; }

    public string AvatarURL { get; private set; }

    public float FTP { get; private set; }

    /// <summary>
    /// Seconds since the last update from the network.
    /// </summary>
    public double LastUpdateAge { get { return DateTime.UtcNow.Subtract(lastUpdate).TotalSeconds; } }

    public void UpdateWithNetworkInfo(RiderInfo info) {
        Name = info.Username;
        Sex = info.Gender == RiderGender.Male ? Sex.Male : Sex.Female;
        Color = new Color(info.Color.R / 255f, info.Color.G / 255f, info.Color.B / 255f);
        AvatarURL = info.AvatarUrl;
        FTP = info.Ftp;
        lastUpdate = DateTime.UtcNow;
    }

    public void UpdateWithNetworkData(RiderRuntimeData data) {
        RouteDistance = data.Distance;
        IsAtFinish = Route != null && RouteDistance >= Route.Length;
        Speed = data.Speed;
        SetCurrentSample(new Sample(SampleType.Power, data.Power, VTTimestamp.Now));
        if (!float.IsNaN(data.Cadence))
            SetCurrentSample(new Sample(SampleType.Cadence, data.Cadence, VTTimestamp.Now));
        lastUpdate = DateTime.UtcNow;
    }

    /// <summary>
    /// Between updates the rider goes on at its last speed.
    /// </summary>
    protected override void Move(double seconds) {
        Advance(Speed * seconds);
    }
}
