/*
 * Spawns copies of a text prefab at random points inside a UI rectangle on a timer, filling each
 * with text read from CSV assets. Start checks the references, falls back to the single csvFile
 * when the array is empty, parses every file into rows, then starts an endless coroutine. Each
 * tick plays a sound, and spawns one item only while the static OnContects flag is set. Files take
 * turns and a random row is picked from each. The static fields let other scripts switch spawning
 * on and off, change the interval, and read which file and row were used last.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContectsSpawer : MonoBehaviour
{
    [Header("CSV 设置")]
    public TextAsset[] csvFiles;               // 要随机读取的CSV文件数组
    public TextAsset csvFile;
    public static float spawnInterval = 1.5f;   // 生成时间间隔（秒）
    public int targetColumnIndex = 0;                   // 要读取的列索引（0开始）
    public static bool useSecondHalf = false;

    [Header("生成设置")]
    public GameObject prefab;           // 要生成的预制体
    public RectTransform spawnArea;     // 生成区域（需为 RectTransform）

    // 解析后的数据：每个文件对应一个 List<string[]>
    private List<string[]>[] parsedData;
    // 当前顺序轮询的索引
    private int currentFileIndex;

    private Coroutine spawnCoroutine;   // 协程引用，用于停止生成

    public static bool OnContects = false;   // 是否激活生成
    public static int LastUsedRowIndex;
    public static int LastUsedFileIndex;   // 存储最后实际使用的文件索引（供外部查询）
    public AudioClip pickupSound;

    void Start()
    {
        // 基础检查
        if (prefab == null)
        {
            Debug.LogError("预制体未指定！");
            return;
        }

        if (spawnArea == null)
        {
            Debug.LogError("生成范围未指定！");
            return;
        }

        if (csvFiles == null || csvFiles.Length == 0)
        {
            if (csvFile != null)
            {
                csvFiles = new TextAsset[] { csvFile };
                Debug.Log("已自动使用单个 csvFile 文件");
            }
        }

        if (csvFiles == null || csvFiles.Length == 0)
        {
            Debug.LogError("未指定任何 CSV 文件！");
            return;
        }

        SoundManager.Instance.StopSounds();
        ParseCSV();
        StartSpawning();
    }

    private void ParseCSV()
    {
        // The column read is the current SoundManager.Language value, so each CSV column holds one
        // language; this replaces the Inspector value on every parse.
        targetColumnIndex = SoundManager.Language;
        parsedData = new List<string[]>[csvFiles.Length];

        for (int i = 0; i < csvFiles.Length; i++)
        {
            TextAsset file = csvFiles[i];
            if (file == null)
            {
                Debug.LogError($"第 {i + 1} 个 CSV 文件为空！");
                // A missing asset still gets an empty list so parsedData stays aligned with
                // csvFiles; that file yields null whenever its turn comes.
                parsedData[i] = new List<string[]>();
                continue;
            }

            List<string[]> fileData = new List<string[]>();
            // Empty entries are removed and each line is trimmed, which drops blank lines and
            // trailing carriage returns; cells split on every comma, so a comma inside a cell
            // always starts a new cell.
            string[] lines = file.text.Split('\n', System.StringSplitOptions.RemoveEmptyEntries);
            for (int j = 0; j < lines.Length; j++)
            {
                string line = lines[j].Trim();
                if (string.IsNullOrEmpty(line)) continue;

                string[] cells = line.Split(',');
                // Rows too short to contain the chosen column are skipped, which keeps the column
                // index in GetRandomValueFromCSV in range.
                if (cells.Length > targetColumnIndex)
                    fileData.Add(cells);
                else
                    Debug.LogWarning($"文件 {file.name} 第 {j + 1} 行列数不足");
            }

            parsedData[i] = fileData;
            Debug.Log($"文件 [{file.name}] 解析完成，共 {fileData.Count} 行");
        }

        // 初始化轮询索引（只初始化一次，之后每次生成后推进）
        currentFileIndex = 0;
    }

    // 每次生成一个文本（轮询 + 随机）
    private string GetRandomValueFromCSV()
    {
        if (parsedData == null || parsedData.Length == 0)
            return null;

        // 记录本次使用的文件索引并保存（供外部查询）
        int idxToUse = currentFileIndex;
        // The turn advances before the empty check, so an empty file still uses up its turn; with
        // three files the order is 0, 1, 2, 0, 1.
        var data = parsedData[idxToUse];
        // 推进下一次的轮询索引
        currentFileIndex = (currentFileIndex + 1) % parsedData.Length;

        if (data == null || data.Count == 0)
            return null;

        // The int overload of Random.Range excludes its upper bound, giving 0 to Count-1;
        // LastUsedRowIndex and LastUsedFileIndex change only when a row is actually returned.
        int rowIndex = Random.Range(0, data.Count);

        // 保存本次随机到的行索引，以及本次使用的文件索引
        LastUsedRowIndex = rowIndex;
        LastUsedFileIndex = idxToUse;

        return data[rowIndex][targetColumnIndex];
    }

    private void SpawnOne()
    {
        if (prefab == null) return;

        // 从 CSV 获取字符串
        string value = GetRandomValueFromCSV();
        // A null or empty cell means nothing spawns this tick, although that file's turn is
        // already spent.
        if (string.IsNullOrEmpty(value)) return;

        // 实例化预制体
        GameObject go = Instantiate(prefab);
        // The Text may sit on any child; without one, the new copy is destroyed so no blank item
        // remains.
        Text textComp = go.GetComponentInChildren<Text>();
        if (textComp == null)
        {
            Debug.LogError("预制体中未找到 Text 组件！");
            Destroy(go);
            return;
        }

        // 设置文本
        textComp.text = value;

        // 随机生成位置
        Vector3 randomPos = GetRandomPositionInRect(spawnArea);

        // 设置父物体为 spawnArea，并确保坐标是基于世界空间的
        go.transform.SetParent(spawnArea, false);   // false 表示使用本地坐标系（Canvas 下）
        // The position is set as a world position after parenting, so the item lands inside
        // spawnArea's world rectangle whatever the parent's pivot or scale.
        go.transform.position = randomPos;          // 直接设置世界坐标（Canvas 下的世界即本地）
    }

    // 在 RectTransform 范围内随机取一个点（世界坐标）
    private Vector3 GetRandomPositionInRect(RectTransform rectTrans)
    {
        Vector3[] corners = new Vector3[4];
        // Corners 0 and 2 are opposite corners, so X and Y are drawn between them, and corner 0's
        // Z keeps the item on the rectangle's plane.
        rectTrans.GetWorldCorners(corners);

        // corners 顺序：左下、左上、右上、右下（世界坐标）
        float randomX = Random.Range(corners[0].x, corners[2].x);
        float randomY = Random.Range(corners[0].y, corners[2].y);
        return new Vector3(randomX, randomY, corners[0].z);
    }

    /// <summary>
    /// 启动无限生成
    /// </summary>
    public void StartSpawning()
    {
        // Stopping any running loop first prevents two loops from spawning at double rate.
        if (spawnCoroutine != null)
            StopCoroutine(spawnCoroutine);

        spawnCoroutine = StartCoroutine(SpawnLoop());
    }

    /// <summary>
    /// 停止生成
    /// </summary>
    public void StopSpawning()
    {
        if (spawnCoroutine != null)
        {
            // Sounds are stopped only when a loop was running, so a second call does nothing.
            SoundManager.Instance.StopSounds();
            StopCoroutine(spawnCoroutine);
            spawnCoroutine = null;
        }
    }

    private IEnumerator SpawnLoop()
    {
        while (true)
        {
            // The wait comes first, so the first item appears one interval after starting;
            // spawnInterval is re-read on every pass, so changing the static value affects the
            // next wait.
            yield return new WaitForSeconds(spawnInterval);
            // The sound plays on every tick, and when spawning is off it is stopped again right
            // away.
            SoundManager.Instance.PlaySounds(pickupSound, 0);
            if (OnContects)
            {
                SpawnOne();
            }
            else
            {
                SoundManager.Instance.StopSounds();
            }
        }
    }

    /// <summary>
    /// 外部调用，切换使用后半部分文本
    /// </summary>
    public void SetUseSecondHalf(bool value)
    {
        // Only the flag is stored; the parsing and row choice in this class never read
        // useSecondHalf.
        useSecondHalf = value;
        Debug.LogWarning("前后半选择功能已取消，SetUseSecondHalf 不再生效");
    }

    /// <summary>
    /// 重新加载 CSV（修改 CSV 内容后调用）
    /// </summary>
    public void ReloadCSV()
    {
        // Re-parsing also re-reads the language column and sends the next spawn back to the first
        // file.
        ParseCSV();
    }

    private void OnDestroy()
    {
        // Stops the loop and its sounds when this object is destroyed.
        StopSpawning();
    }
}
