using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Collections.Generic;

/*
   Name: TuningDataDic
   Desc: A list that holds all the tuning data for the game, usually
         refreshed when needed from the server.
*/
public class TuningDataDic : Dictionary<string, TuningManager.TuningData>
{
    /// <summary>
    /// An entry is usable only after a successful download has set synced and filled data.
    /// </summary>
    public bool IsTuningDataValid(string name)
    {
        return ContainsKey(name) && this[name].synced && this[name].data != null;
    }
}

/// <summary>
/// Downloads the tuning asset files named in the inspector and keeps their raw bytes in memory.
/// </summary>
public class TuningManager : MonoBehaviour
{
    static TuningManager s_instance;

    //The name of the asset files that hold tuning information on server:
    [SerializeField]
    List<string> m_assetsToDownload;

    //Data specific members:
    TuningDataDic m_assets = new TuningDataDic();

    /// <summary>
    /// Looked up lazily in the scene on first access. Returns null if no TuningManager exists.
    /// </summary>
    public static TuningManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<TuningManager>();
            }
            return s_instance;
        }
    }

    public TuningDataDic Assets
    {
        get
        {
            return m_assets;
        }
    }

    void Awake()
    {
        // Kept across scene loads so downloaded tuning data survives them.
        DontDestroyOnLoad(gameObject);

        // Seeds one unsynced entry per name. A duplicate name in the list makes Dictionary.Add
        // throw.
        foreach (var item in m_assetsToDownload)
        {
            m_assets.Add(item, new TuningData { assetName = item });
        }
    }

    /// <summary>
    /// The "tuning" package must be loaded before individual assets can be read from it.
    /// </summary>
    public void DownloadTuningFiles(Action<bool> callback, Action<int, int> progress)
    {
        //Load the asset package first
        Playground.App.Assets.Load("tuning", (err) =>
        {
            if (err == Playground.Error.OK)
            {
                StartCoroutine(DownloadFiles(callback, progress));
            }
            else
            {
                Debug.LogError("Unable to load tuning package: " + err);
                callback(false);
            }
        });
    }

    IEnumerator DownloadFiles(Action<bool> callback, Action<int, int> progress)
    {
        int count = 1;

        Debug.Log("----------------------- DOWNLOAD FILES");

        // The wait flag makes downloads run one at a time. The next asset is requested only after
        // the previous callback clears it.
        bool wait = false;
        bool success = true;
        foreach (var assetName in m_assets.Keys)
        {
            while (wait)
            {
                yield return null;
            }

            wait = true;
            //Load each asset tuning file and store in memory: - Playground has a way of storing these in File IO format, but I find just storing Texts is easier
            Playground.App.Assets.Load("tuning", assetName, (Stream data, Playground.Error error) =>
            {
                if (error == Playground.Error.OK)
                {
                    m_assets[assetName].data = new byte[data.Length];
                    data.Read(m_assets[assetName].data, 0, (int)data.Length);
                    m_assets[assetName].synced = true;
                    // count starts at 1, so progress reports files completed so far, for example
                    // (1, 5) after the first of five. Failed files do not advance it.
                    progress(count++, m_assets.Count);
                }
                else
                {
                    success = false;
                    Debug.Log("Missing package or asset, directions for how to upload are in the CMS example at http://localhost:8090/portal/docs/script_api/documents/SimpleSampleWalkthrough.html " + assetName);
                }

                wait = false;
            });
        }

        while (wait) yield return null;
        callback(success);
    }

    /// <summary>
    /// Declare the tuning data type and contents here:
    /// </summary>
    public class TuningData
    {
        public string assetName;
        public byte[] data;
        public bool synced;
    }
}
