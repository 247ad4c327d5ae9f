/*
 * Upgrades a loaded PersistedData save to schema version 5, one version at a time, and records in
 * MetricsManager.telemetry_mig which path was taken. The public Migrate keeps passing the data to
 * the private Migrate dispatcher while schemaVersion is below the target. The dispatcher picks one
 * step method from the current version. Each step builds a new PersistedData, copies the fields,
 * rebuilds the level list from cloned entries, copies preferences and inventory through
 * CloneListCloningValues, and returns the result one version higher.
 */
using System;
using System.Linq;

using System.Collections.Generic;

public class PersistedDataMigrator
{
    /// <summary>
    /// Target schema: Migrate loops until schemaVersion reaches this value, and data already at or
    /// above it is returned without changes.
    /// </summary>
    public const int expectedSaveDataVersion = 5;

    /// <summary>
    /// Builds a new list with capacity original.Count that holds each element's Clone() result,
    /// cast back to TValue, in the original order; a null original throws on the Count access.
    /// </summary>
    public static List<TValue> CloneListCloningValues<TValue>(List<TValue> original) where TValue : ICloneable
    {
        List<TValue> returnValue = new List<TValue>(original.Count);
        foreach (TValue val in original)
        {
            returnValue.Add((TValue)val.Clone());
        }
        return returnValue;
    }

    //  Migrate all save data to the latest version #
    public static PersistedData Migrate(PersistedData data)
    {
        // Fast path for current saves, flagged ExistingUser. Null data skips this and falls
        // through to the else branch below, which sets telemetry to 0 and returns null.
        if (data != null && data.schemaVersion >= expectedSaveDataVersion)
        {
            MetricsManager.telemetry_mig = ((int)PersistedDataManager.MIGRATION_STATUS.ExistingUser);
            PDebug.Log("Save data version is the latest, doing nothing");
            return data;
        }

        PersistedData toReturn = data;

        // Captured before the loop so the telemetry flag can name the starting version once
        // schemaVersion has been overwritten.
        int originalDataVersion = 0;
        if (toReturn != null)
        {
            originalDataVersion = data.schemaVersion;
        }

        // Each pass advances exactly one version, so a v2 save goes 2→3, 3→4, 4→5 in three calls.
        // A version with no matching case throws from the dispatcher and ends the whole migration.
        while (toReturn != null && toReturn.schemaVersion < expectedSaveDataVersion)
            toReturn = Migrate(toReturn, toReturn.schemaVersion);

        // Gets the status flag for the telemetry data
        if (toReturn != null)
        {
            int targetDataVersion = toReturn.schemaVersion;
            // For a save that started at v3 this builds "V3ToV5User". Enum.Parse throws
            // ArgumentException unless MIGRATION_STATUS has a member with exactly that name.
            string migStatusFlagString = string.Format("V{0}ToV{1}User", originalDataVersion, targetDataVersion);

            PersistedDataManager.MIGRATION_STATUS migStatusFlag =
                    (PersistedDataManager.MIGRATION_STATUS)Enum.Parse(typeof(PersistedDataManager.MIGRATION_STATUS), migStatusFlagString);
            MetricsManager.telemetry_mig = ((int)migStatusFlag);
        }
        else
        {
            MetricsManager.telemetry_mig = 0;
        }

        return toReturn;
    }

    /// <summary>
    /// Maps the current version to its single-step migration. Versions below 2 reach the default
    /// case and throw, which propagates out of the public Migrate.
    /// </summary>
    private static PersistedData Migrate(PersistedData data, int dataVersion)
    {
        switch (dataVersion)
        {
            case 2:
                PDebug.Log("Migrate save data format from version 2 to version 3");
                return MigrateFromV2ToV3(data);

            case 3:
                PDebug.Log("Migrate save data format from version 3 to version 4");
                return MigrateFromV3ToV4(data);

            case 4:
                PDebug.Log("Migrate save data format from version 4 to version 5");
                return MigrateFromV4ToV5(data);

            default:
                throw new Exception("Unknown save data version: " + dataVersion);
        }
    }

    /// <summary>
    /// Copies every scalar field unchanged and clones each level. It sets
    /// hasCompletedAllAvailableContent to true when a level named "level090c" has a positive
    /// maxScore; otherwise the flag keeps the value a new PersistedData gives it.
    /// </summary>
    private static PersistedData MigrateFromV4ToV5(PersistedData inData)
    {
        if (inData.schemaVersion != 4)
        {
            throw new Exception("Unknown Error: trying to call MigrateFromV4ToV5() on a non v4 saved data");
        }
        PersistedData outData = new PersistedData();
        outData.schemaVersion = 5;
        outData.lifeCount = inData.lifeCount;
        outData.coinBalance = inData.coinBalance;
        outData.isMonetizer = inData.isMonetizer;
        outData.boughtLifePacks = inData.boughtLifePacks;
        outData.boughtPOLExtraBalls = inData.boughtPOLExtraBalls;
        outData.hasSentFBRequest = inData.hasSentFBRequest;
        outData.playerID = inData.playerID;
        outData.playerFBID = inData.playerFBID;
        outData.roundID = inData.roundID;
        outData.maxLevelPlayed = inData.maxLevelPlayed;
        outData.crewGateName = inData.crewGateName;
        outData.crewGateIsCompleted = inData.crewGateIsCompleted;
        outData.crewGateTimerEndTime = inData.crewGateTimerEndTime;
        outData.localNotificationEnabled = inData.localNotificationEnabled;
        outData.extraBallBoostEnabled = inData.extraBallBoostEnabled;
        outData.lastReturnFlowTime = inData.lastReturnFlowTime;
        outData.boostsUsedCount = inData.boostsUsedCount;
        // Cleared so that the clones taken from inData are the only level entries in the result.
        outData.levels.Clear();

        foreach (PersistedLevelData sldata in inData.levels)
        {
            outData.levels.Add(sldata.Clone() as PersistedLevelData);

            if (sldata.name == "level090c" && sldata.maxScore > 0)
            {
                outData.hasCompletedAllAvailableContent = true;
            }
        }

        outData.preferences = CloneListCloningValues<PersistedPreferenceData>(inData.preferences);
        outData.inventory = CloneListCloningValues<InventoryItemData>(inData.inventory);

        // A playerID of "Unknown", null or empty is replaced with
        // PeggleUtil.Instance.EncryptedPlayerId; every step applies this same rule.
        if (outData.playerID == "Unknown" || string.IsNullOrEmpty(outData.playerID))
        {
            outData.playerID = PeggleUtil.Instance.EncryptedPlayerId;
        }

        return outData;
    }

    /// <summary>
    /// Same field copy as the v4 to v5 step apart from the completion flag; the output differs from
    /// the input only in schemaVersion and in holding new cloned lists.
    /// </summary>
    private static PersistedData MigrateFromV3ToV4(PersistedData inData)
    {
        if (inData.schemaVersion != 3)
        {
            throw new Exception("Unknown Error: trying to call MigrateFromV3ToV4() on a non v3 saved data");
        }
        PersistedData outData = new PersistedData();
        outData.schemaVersion = 4;
        outData.lifeCount = inData.lifeCount;
        outData.coinBalance = inData.coinBalance;
        outData.isMonetizer = inData.isMonetizer;
        outData.boughtLifePacks = inData.boughtLifePacks;
        outData.boughtPOLExtraBalls = inData.boughtPOLExtraBalls;
        outData.hasSentFBRequest = inData.hasSentFBRequest;
        outData.playerID = inData.playerID;
        outData.playerFBID = inData.playerFBID;
        outData.roundID = inData.roundID;
        outData.maxLevelPlayed = inData.maxLevelPlayed;
        outData.crewGateName = inData.crewGateName;
        outData.crewGateIsCompleted = inData.crewGateIsCompleted;
        outData.crewGateTimerEndTime = inData.crewGateTimerEndTime;
        outData.localNotificationEnabled = inData.localNotificationEnabled;
        outData.extraBallBoostEnabled = inData.extraBallBoostEnabled;
        outData.lastReturnFlowTime = inData.lastReturnFlowTime;
        outData.boostsUsedCount = inData.boostsUsedCount;
        outData.levels.Clear();

        foreach (PersistedLevelData sldata in inData.levels)
        {
            outData.levels.Add(sldata.Clone() as PersistedLevelData);
        }

        outData.preferences = CloneListCloningValues<PersistedPreferenceData>(inData.preferences);
        outData.inventory = CloneListCloningValues<InventoryItemData>(inData.inventory);

        if (outData.playerID == "Unknown" || string.IsNullOrEmpty(outData.playerID))
        {
            outData.playerID = PeggleUtil.Instance.EncryptedPlayerId;
        }

        return outData;
    }

    /// <summary>
    /// Copies fewer fields than the later steps: boughtLifePacks and boughtPOLExtraBalls keep the
    /// defaults of a new PersistedData. It derives the crew gate from maxLevelPlayed and keeps only
    /// levels numbered 1 to 31.
    /// </summary>
    private static PersistedData MigrateFromV2ToV3(PersistedData inData)
    {
        if (inData.schemaVersion != 2)
        {
            throw new Exception("Unknown Error: trying to call MigrateFromV2ToV3() on a non v2 saved data");
        }
        PersistedData outData = new PersistedData();
        outData.schemaVersion = 3;
        outData.lifeCount = inData.lifeCount;
        outData.coinBalance = inData.coinBalance;
        outData.isMonetizer = inData.isMonetizer;
        outData.hasSentFBRequest = inData.hasSentFBRequest;
        outData.playerID = inData.playerID;
        outData.playerFBID = inData.playerFBID;
        outData.roundID = inData.roundID;
        outData.localNotificationEnabled = inData.localNotificationEnabled;
        outData.extraBallBoostEnabled = inData.extraBallBoostEnabled;
        outData.lastReturnFlowTime = inData.lastReturnFlowTime;
        outData.boostsUsedCount = inData.boostsUsedCount;

        // Only create gate when player already played some level.
        // This general work around purposefully didn't consider the case of user using 1.3 version and
        // then return the game to any pegglet 1.2 versions.
        if (inData.maxLevelPlayed > 31)
        {
            // Progress past 31 is capped. For example, maxLevelPlayed 40 becomes 31 with gate
            // level031 already completed, which matches the level filter below that drops levels
            // above 31.
            outData.maxLevelPlayed = 31;
            outData.crewGateName = "level031";
            outData.crewGateIsCompleted = true;
            outData.crewGateTimerEndTime = string.Empty;
        }
        else if (inData.maxLevelPlayed >= 16)
        {
            // From 16 to 31 the value is kept and gate level016 is marked completed; for example,
            // 20 stays 20.
            outData.maxLevelPlayed = inData.maxLevelPlayed;
            outData.crewGateName = "level016";
            outData.crewGateIsCompleted = true;
            outData.crewGateTimerEndTime = string.Empty;
        }
        else
        {
            // Below 16 no gate is assigned, and all gate fields are left empty or false.
            outData.maxLevelPlayed = inData.maxLevelPlayed;
            outData.crewGateName = string.Empty;
            outData.crewGateIsCompleted = false;
            outData.crewGateTimerEndTime = string.Empty;
        }

        outData.levels.Clear();
        foreach (PersistedLevelData sldata in inData.levels)
        {
            // Characters 5 to 7 of the name hold the level number, so "level031" gives "031" and
            // then 31. A name shorter than 8 characters makes Substring throw. A non-numeric slice
            // makes TryParse set number to 0, which drops the entry.
            string levelNum = sldata.name.Substring(5, 3);
            int number = -1;
            int.TryParse(levelNum, out number);

            if (number > 0 && number <= 31)
            {
                outData.levels.Add(sldata.Clone() as PersistedLevelData);
            }
        }

        outData.preferences = CloneListCloningValues<PersistedPreferenceData>(inData.preferences);
        outData.inventory = CloneListCloningValues<InventoryItemData>(inData.inventory);

        if (outData.playerID == "Unknown" || string.IsNullOrEmpty(outData.playerID))
        {
            outData.playerID = PeggleUtil.Instance.EncryptedPlayerId;
        }

        return outData;
    }
}
