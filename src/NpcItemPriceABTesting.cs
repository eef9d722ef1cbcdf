/*
 * Holds NPC item prices for an A/B test, keyed first by item id and then by cohort name. When the
 * game loads, a hook creates a persistent GameObject carrying this component. Its Start asks the
 * download manager for a local copy of a CSV, which is read, decrypted and handed row by row to
 * ReadCSV. Row 0 becomes the list of cohort names, and each later row maps its first cell to a
 * table of cohort prices. GetNpcPrice reads the player's cohort from game constants and falls back
 * to CONTROL.
 */
using System.Collections.Generic;
using System.IO;
using System;
using QuameVio.Lannodex;
using UnityEngine;

public class NpcItemPriceABTesting : MonoBehaviour
{
    private static NpcItemPriceABTesting m_instance;
    private const string CSV_FILENAME = "NpcItemPrices.csv";
    private List<string> m_header;
    const string DefaultCohort = "CONTROL";
    private Dictionary<string, Dictionary<string, string>> m_priceDictionary = new Dictionary<string, Dictionary<string, string>>();

    /// <summary>
    /// NpcItemPriceABTesting instance through which we can request Cdn ABTest prices
    /// </summary>
    public static NpcItemPriceABTesting Instance
    {
        get { return m_instance; }
        set { m_instance = value; }
    }
    /// <summary>
    /// The group that this player has been assigned to
    /// </summary>
    private string group
    {
        get
        {
            string value = null;
            // When the constant is missing, an error is logged on every read and CONTROL is used.
            if (GameConstants.TryGetString("NPCITEM_PRICE_GROUP", out value)) return value;
            LogIt.Error(this,"Failed to get group.");
            return DefaultCohort;
        }
    }
    /// <summary>
    /// Returns the price according to the group player is in for the given mivilinId
    /// </summary>
    /// <returns>The npc price.</returns>
    public int? GetNpcPrice(string mivilinId)
    {
        Dictionary<string, string> group;
        if (!m_priceDictionary.TryGetValue(mivilinId, out group)) return null;
        string priceString;
        // Tries the player's cohort first, then CONTROL. For example, a row with only CONTROL=50
        // gives 50 to every cohort. A missing item, a missing cell or text that is not an integer
        // all return null instead of a price.
        if (!group.TryGetValue(this.group, out priceString) && !group.TryGetValue(DefaultCohort, out priceString)) return null;
        int priceValue;
        if (!int.TryParse(priceString, out priceValue)) return null;
        return priceValue;
    }

    // Use this for initialization
    void Start()
    {
        CheckCdnForUpdatedNpcItemPrices();
    }


    /// <summary>
    /// Goes to CDN and checks if there is a new CSV that needs to be downloaded
    /// </summary>
    private void CheckCdnForUpdatedNpcItemPrices()
    {
        var dlMan = QuameVio.ServerService.DownloadManager.Instance;
        dlMan.GetLocalPathAsync(new DownloadRequest(CSV_FILENAME, HandleDownloadCallback));
    }

    void HandleDownloadCallback(CdnResult cdnResult)
    {
        if (cdnResult.Success)
        {
            if (!string.IsNullOrEmpty(cdnResult.LocalPath) && File.Exists(cdnResult.LocalPath))
            {
                // Errors thrown while loading are logged here, so they do not escape the download
                // callback.
                try
                {
                    LoadCSV(cdnResult.LocalPath);
                }
                catch (Exception e)
                {
                    LogIt.Error(this, e.Message);
                }
            }
            else LogIt.Warn(this, "The file does not exist on the path.");

        }
        else
        {
            LogIt.Error(this, "Download failed. Error :" + cdnResult.Error);
        }
    }
    private void LoadCSV(string localPath)
    {
        string fileData = null;
        if (File.Exists(localPath))
        {
            try
            {
                fileData = File.ReadAllText(localPath);
                fileData = QuameVio.Encryption.Decrypt(fileData);
            }
            catch (Exception e)
            {
                LogIt.Error(this, e.Message);
            }
        }
        else
        {
            LogIt.Error(this, "The file does not exist on the path.");
        }
        if (!string.IsNullOrEmpty(fileData))
        {
            fgCSVReader.LoadFromString(fileData, ReadCSV);
        }
    }
    void ReadCSV(int lineIndex, List<string> line)
    {
        if (lineIndex == 0)
        {
            ParseHeader(line);
        }
        else
        {
            ParseLine(line);
        }
    }

    void ParseHeader(List<string> line)
    {
        // ParseLine looks up cohort names in m_header by column index, so row 0 must be handled
        // before any data row.
        m_header = new List<string>(line);
    }

    void ParseLine(List<string> line)
    {
        var dictionary = new Dictionary<string, string>(line.Count - 1);
        // Column 0 is the item id, so it is skipped. Cells past the header's length, empty cells
        // and cells under an empty header name are dropped. A cohort left blank therefore falls
        // back to CONTROL in GetNpcPrice.
        for (int j = 1; j < m_header.Count && j < line.Count; ++j)
        {
            string text = line[j];
            if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(m_header[j]))
            {
                dictionary[m_header[j]] = text;
            }
        }
        // If an item id appears twice, the later row replaces the earlier one.
        m_priceDictionary[line[0]] = dictionary;
    }

    /// <summary>
    /// Runs when the game loads, so the instance exists without being placed in any scene.
    /// DontDestroyOnLoad keeps it alive across scene changes.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void CreateInstance()
    {
        var instanceGameObject = new GameObject("NpcItemPriceABTesting");
        m_instance = instanceGameObject.AddComponent<NpcItemPriceABTesting>();
        LogIt.Log("NpcItemPriceABTesting Gameobject created");

        DontDestroyOnLoad(instanceGameObject);
    }
}
