/*
 * Runs a player save as a coroutine wait: the constructor starts LannodexDynamoDB.SavePlayer with
 * HandleResult as its callback, and keepWaiting stays true until that callback records
 * isSuccessful and sets isDone.
 */
using System;
using UnityEngine;

public class SavePlayerYieldable : CustomYieldInstruction
{
    public SavePlayerYieldable(LannodexDynamoDB lannodexDynamoDB, QuameVio.Lannodex.LannodexPlayerData playerData)
    {
        Action<bool> handleResult = HandleResult;
        lannodexDynamoDB.SavePlayer(handleResult, playerData);
    }

    public bool isDone { get; private set; }

    public bool isSuccessful { get; private set; }

    public override bool keepWaiting => !this.isDone;

    private void HandleResult(bool isSuccessful)
    {
        this.isSuccessful = isSuccessful;
        this.isDone = true;
    }
}
