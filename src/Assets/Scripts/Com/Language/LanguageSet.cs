/*
 * Fills an ordered array of UI Text components from a CSV TextAsset, where each nonblank data line
 * holds one text in up to three language columns. Awake parses the asset into csvData, and
 * OnEnable then writes the column chosen by the static SoundManager.Language into every Text, so
 * the shown language follows that shared value each time the object is enabled. ApplyLanguage
 * parses on demand if csvData is still empty. ReloadCSV parses the file again before applying.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LanguageSet : MonoBehaviour
{
    [Header("Text 组件数组（按顺序对应 CSV 行号）")]
    public Text[] targetTexts;

    [Header("CSV 数据源")]
    public TextAsset csvFile;

    [Header("CSV 解析设置")]
    public bool hasHeader = false;

    [Header("默认语言（可选）")]
    public int defaultLanguageIndex = 0;

    /// <summary>
    /// One entry per nonblank data line, in file order; entry i feeds targetTexts[i].
    /// </summary>
    private List<string[]> csvData = new List<string[]>();

    void Awake()
    {
        if (csvFile != null)
            ParseCSV();
        else
            Debug.LogError("TextLocalizer：未指定 CSV 文件！", this);
    }

    void OnEnable()
    {
        defaultLanguageIndex = SoundManager.Language;
        ApplyLanguage(SoundManager.Language);
    }

    public void ParseCSV()
    {
        if (csvFile == null)
        {
            Debug.LogError("TextLocalizer：无法解析空的 CSV 文件！", this);
            return;
        }

        csvData.Clear();
        // Splitting on '\n' leaves a trailing '\r' with CRLF line endings, which the Trim below
        // removes. Blank lines are skipped, so a blank line in the middle of the file shifts every
        // later row up by one Text slot.
        string[] lines = csvFile.text.Split('\n');
        int startIndex = hasHeader ? 1 : 0;

        for (int i = startIndex; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (string.IsNullOrEmpty(line))
                continue;

            string[] cells = System.Text.RegularExpressions.Regex.Split(line, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)"); // 引号内的逗号不分列
            for (int j = 0; j < cells.Length; j++)
            {
                // Example: the line a,"b, c",d gives three cells, and this trim strips the outer
                // quotes to leave a, then b, c, then d. Only quotes at the ends of a cell are
                // removed.
                cells[j] = cells[j].Trim().Trim('"');
            }
            csvData.Add(cells);
        }

        Debug.Log($"TextLocalizer：成功解析 CSV，共 {csvData.Count} 行数据。", this);
    }

    public void ApplyLanguage(int languageIndex)
    {
        languageIndex = SoundManager.Language;  

        if (targetTexts == null || targetTexts.Length == 0)
        {
            Debug.LogWarning("TextLocalizer：targetTexts 数组为空，无法赋值。", this);
            return;
        }

        if (csvData == null || csvData.Count == 0)
        {
            if (csvFile != null)
                ParseCSV();
            else
            {
                Debug.LogError("TextLocalizer：CSV 文件未赋值或解析失败，无法应用语言。", this);
                return;
            }
        }

        // Only columns 0, 1 and 2 are accepted; any other value leaves every Text unchanged.
        if (languageIndex < 0 || languageIndex > 2)
        {
            Debug.LogError($"TextLocalizer：语言索引 {languageIndex} 无效，请输入 0、1 或 2。", this);
            return;
        }

        for (int i = 0; i < targetTexts.Length; i++)
        {
            if (targetTexts[i] == null)
                continue;

            // Texts beyond the last row, and rows too short for the column, get an empty string
            // and a warning rather than keeping their old text.
            if (i < csvData.Count)
            {
                string[] rowData = csvData[i];
                if (languageIndex < rowData.Length)
                {
                    targetTexts[i].text = rowData[languageIndex];
                }
                else
                {
                    targetTexts[i].text = string.Empty;
                    Debug.LogWarning($"TextLocalizer：第 {i} 行数据只有 {rowData.Length} 列，无法获取列索引 {languageIndex}。", this);
                }
            }
            else
            {
                targetTexts[i].text = string.Empty;
                Debug.LogWarning($"TextLocalizer：Text 组件数量 ({targetTexts.Length}) 超过 CSV 行数 ({csvData.Count})，第 {i} 个组件无对应数据。", this);
            }
        }
    }

    public void ReloadCSV()
    {
        ParseCSV();
        // csvData has just been cleared and re-read, and the column again comes from
        // SoundManager.Language, the value defaultLanguageIndex was last copied from in OnEnable.
        ApplyLanguage(defaultLanguageIndex);
    }

    public void SetLanguageToChinese() => ApplyLanguage(0);
    public void SetLanguageToEnglish() => ApplyLanguage(1);
    public void SetLanguageToJapanese() => ApplyLanguage(2);
}
