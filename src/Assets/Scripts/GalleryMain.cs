/*
 * Drives a gallery of five animated groups, each opened from up to five buttons. Start binds each
 * button to OnButtonClicked with its group and position. A click fires PanelAni "OPEN" and
 * restarts DelayedSwitch, which clears "fast" and "CGOn" on the current group, waits 0.3 s, then
 * lets ExecuteGroupSwitch show only the chosen group with AniNum set to the button position.
 * FastChange, DelayedSwitch and ExecuteGroupSwitch share currentGroupIndex, and OnIntParamChanged
 * reports each new button index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GalleryMain : MonoBehaviour
{
    // Inspector窗口配置
    [SerializeField] private GameObject[] groupObjects;
    [SerializeField] private Transform[] buttonGroupParents;

    // 存储当前传递的int参数
    private int currentIntParam = 0;
    private Coroutine delayCoroutine;
    private int currentGroupIndex = -1;

    /// <summary>
    /// Subscribers receive the button index each time a switch completes.
    /// </summary>
    public Action<int> OnIntParamChanged;
    private bool isFast;
    public Animator PanelAni;

    private void OnEnable()
    {
        ContectsSpawer.OnContects = false;
        AutoSaveManager.CanSave = true;
    }
    /// <summary>
    /// Sets "fast" on the last shown group until the next click's DelayedSwitch clears it. It does
    /// nothing before the first switch, while currentGroupIndex is −1.
    /// </summary>
    public void FastChange()
    {
        if (currentGroupIndex >= 0 && currentGroupIndex < groupObjects.Length)
        {
            GameObject targetGroup = groupObjects[currentGroupIndex];
            if (targetGroup != null)
            {
                Animator animator = targetGroup.GetComponent<Animator>();
                if (animator != null)
                {
                    animator.SetBool("fast", true);
                }
            }
        }
    }
    void Start()
    {
        PanelAni = PanelAni.GetComponent<Animator>();
        // 基础校验
        if (groupObjects.Length != 5 || buttonGroupParents.Length != 5)
        {
            Debug.LogError("groupObjects 或 buttonGroupParents 长度必须为5！");
            return;
        }

        // 遍历所有按钮容器，给每个按钮添加点击事件
        for (int groupId = 0; groupId < buttonGroupParents.Length; groupId++)
        {
            Transform buttonParent = buttonGroupParents[groupId];
            List<Button> buttonsInGroup = new List<Button>();

            // Enumerating a Transform yields direct children in hierarchy order. Non-Button
            // children are skipped, so with children [Label, A, B], A gets index 0.
            foreach (Transform child in buttonParent)
            {
                Button btn = child.GetComponent<Button>();
                if (btn != null)
                {
                    buttonsInGroup.Add(btn);
                }
            }

            // Any Button after the fifth in a container gets no listener.
            for (int buttonIndex = 0; buttonIndex < buttonsInGroup.Count && buttonIndex < 5; buttonIndex++)
            {
                Button currentButton = buttonsInGroup[buttonIndex];
                // The copies are needed because a for-loop variable is one variable shared across
                // iterations; without them, every lambda would see the final values.
                int capturedGroupId = groupId;
                int capturedButtonIndex = buttonIndex;

                currentButton.onClick.AddListener(() =>
                {
                    OnButtonClicked(capturedGroupId, capturedButtonIndex);
                });
            }
        }
    }

    /// <summary>
    /// 按钮点击公共方法，由按钮事件调用，触发组切换和channge
    /// </summary>
    public void OnButtonClicked(int groupId, int buttonIndex)
    {
        OnButtonClicked(groupId, buttonIndex, false);
    }

    /// <summary>
    /// 支持是否立即切换的按钮点击方法
    /// </summary>
    private void OnButtonClicked(int groupId, int buttonIndex, bool immediate)
    {
        PanelAni.SetTrigger("OPEN");
        //延迟执行0.3s
        if (delayCoroutine != null) StopCoroutine(delayCoroutine);
        delayCoroutine = StartCoroutine(DelayedSwitch(groupId, buttonIndex));
    }

    /// <summary>
    /// 延时切换分组，停止上一个显示
    /// </summary>
    private IEnumerator DelayedSwitch(int newGroupId, int newButtonIndex)
    {
        // StartCoroutine runs this synchronously up to the wait, so the old group is reset even if
        // the switch is later cancelled.
        ContectsSpawer.OnContects = false;
        if (currentGroupIndex >= 0 && currentGroupIndex < groupObjects.Length)
        {
            GameObject targetGroup = groupObjects[currentGroupIndex];

            if (targetGroup != null)
            {
                Animator animator = targetGroup.GetComponent<Animator>();
                if (animator != null)
                {
                    animator.SetBool("fast", false);
                    animator.SetBool("CGOn", false);
                }
            }
        }
        yield return new WaitForSeconds(0.3f);

        // 执行实际的切换逻辑
        ExecuteGroupSwitch(newGroupId, newButtonIndex);

        delayCoroutine = null;
    }

    /// <summary>
    /// 执行组切换的核心方法
    /// </summary>
    private void ExecuteGroupSwitch(int activeGroupId, int buttonIndex)
    {
        ContectsSpawer.OnContects = true;
        // 激活指定组，设置int参数，触发通知
        if (activeGroupId >= 0 && activeGroupId < groupObjects.Length)
        {
            GameObject targetGroup = groupObjects[activeGroupId];

            if (targetGroup != null)
            {
                if (!targetGroup.activeSelf)
                {
                    targetGroup.SetActive(true);
                }

                Animator animator = targetGroup.GetComponent<Animator>();

                if (animator != null)
                {
                    // 设置 AniNum 为按钮索引（0,1,2,3,4）
                    animator.SetInteger("AniNum", buttonIndex);
                    animator.SetBool("CGOn", true);
                }
                else
                {
                    Debug.LogWarning($"组 {activeGroupId} 的 GameObject 没有 Animator 组件");
                }
            }
        }

        // 禁用其他组
        for (int i = 0; i < groupObjects.Length; i++)
        {
            if (i != activeGroupId)
            {
                GameObject inactiveGroup = groupObjects[i];

                if (inactiveGroup != null && inactiveGroup.activeSelf)
                {
                    // 清除非激活组的动画参数
                    Animator inactiveAnimator = inactiveGroup.GetComponent<Animator>();

                    if (inactiveAnimator != null)
                    {
                        inactiveAnimator.SetBool("CGOn", false);
                    }

                    inactiveGroup.SetActive(false);
                }
            }
        }

        // This is stored even when activeGroupId is out of range, in which case no group is shown
        // and every group is hidden.
        currentGroupIndex = activeGroupId;
        currentIntParam = buttonIndex;

        OnIntParamChanged?.Invoke(currentIntParam);

        Debug.Log($"执行切换：组 {activeGroupId}，按钮索引 {buttonIndex}，AniNum = {currentIntParam}");
    }

    public int GetCurrentIntParam()
    {
        return currentIntParam;
    }

    public int GetCurrentGroupIndex()
    {
        return currentGroupIndex;
    }

    /// <summary>
    /// 取消延迟切换
    /// </summary>
    public void CancelDelayedSwitch()
    {
        // Only the pending switch stops. The "OPEN" trigger and the reset of the previous group
        // have already happened.
        if (delayCoroutine != null)
        {
            StopCoroutine(delayCoroutine);
            delayCoroutine = null;
        }
    }

    public void AitaSelects(int a)
    {
        // Sets "AitaNum" on every group's Animator, whether the group is shown or hidden.
        foreach (GameObject t in groupObjects)
        {
            t.GetComponent<Animator>().SetInteger("AitaNum", a);
        }
    }
}
