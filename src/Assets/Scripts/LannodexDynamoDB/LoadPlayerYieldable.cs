/*
 * Runs a player load as a Unity coroutine wait. The constructor starts
 * LannodexDynamoDB.LoadPlayerById with HandleResult as its callback. keepWaiting stays true until
 * that callback stores the success, not-found and corrupted flags and the player data.
 */
using System;
using UnityEngine;

public class LoadPlayerYieldable : CustomYieldInstruction
{
    public LoadPlayerYieldable(LannodexDynamoDB lannodexDynamoDB, string idToLoad, bool isFacebookId, bool retry = true)
    {
        Action<bool, bool, bool, QuameVio.Lannodex.LannodexPlayerData> handleResult = HandleResult;
        lannodexDynamoDB.LoadPlayerById(handleResult, idToLoad, isFacebookId, retry);
    }

    public bool isDone { get; private set; }

    public bool isSuccessful { get; private set; }

    public bool notFound { get; private set; }

    public bool isCorrupted { get; private set; }

    public QuameVio.Lannodex.LannodexPlayerData playerData { get; private set; }

    public override bool keepWaiting => !this.isDone;

    private void HandleResult(bool isSuccessful, bool notFound, bool isCorrupted, QuameVio.Lannodex.LannodexPlayerData playerData)
    {
        this.isSuccessful = isSuccessful;
        this.notFound = notFound;
        this.isCorrupted = isCorrupted;
        this.playerData = playerData;
        // isDone is set last, so a waiting coroutine resumes only after every result field is
        // filled.
        this.isDone = true;
    }
}
