using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// An appointment card of the day planning: the patient drags it from its source place onto a
/// free place of the day (or back); a card dropped on a taken place changes places with the card
/// there. After the check it shows whether it was placed right.
/// </summary>
public class VIPLTaskPanelScript : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
    public enum TaskState { tsCorrect, tsWrong }

    public VIPL_Task theTask { get; private set; }
    public bool IsWrong { get; private set; }

    private Action onDragDropEnd;
    private bool infoStayOpen;
    private bool infoWasOpened;
    private List<Image> placeholders;
    private List<RectTransform> otherTasks;
    private TextMeshProUGUI infoText;
    private Vector3 positionBeforeDrag;

    public void SetSize(Vector2 size)
    {
        GetComponent<RectTransform>().sizeDelta = size;
    }

    public void SetTask(VIPL_Task task, Action onDragDropEnd, bool infoStayOpen)
    {
        theTask = task;
        this.onDragDropEnd = onDragDropEnd;
        this.infoStayOpen = infoStayOpen;
        Image image = GetComponent<Image>() ?? gameObject.AddComponent<Image>();
        image.sprite = task.theSprite;
        TextMeshProUGUI nameText = Text("Task Name Text");
        nameText.text = TextParser.Instance.GetValue(task.taskName, -1);
        infoText = Text("Task Info Text");
        // below the hour view a task takes one place whatever its length (duration -1)
        infoText.text = task.taskTimes[0].TaskTime + (task.taskDurations[0] > 0 ? "\n" + task.taskDurations[0] + " min" : "");
        infoText.gameObject.SetActive(infoStayOpen);
    }

    private TextMeshProUGUI Text(string childName)
    {
        Transform child = transform.Find(childName);
        if (child == null)
        {
            child = new GameObject(childName).transform;
            child.SetParent(transform, false);
        }
        return child.GetComponent<TextMeshProUGUI>() ?? child.gameObject.AddComponent<TextMeshProUGUI>();
    }

    public void SetPlaceholders(List<Image> placeholders)
    {
        this.placeholders = placeholders;
    }

    public void SetOtherTasks(List<RectTransform> otherTasks)
    {
        this.otherTasks = otherTasks;
    }

    public void NewTrial()
    {
        IsWrong = false;
        GetComponent<Image>().color = Color.white;
    }

    public void SetTaskState(TaskState state)
    {
        IsWrong = state == TaskState.tsWrong;
        GetComponent<Image>().color = IsWrong ? GlobalConst.HACOLOR_RED : GlobalConst.HACOLOR_GREEN;
    }

    /// <summary>Without infoStayOpen the time and duration open on a click (only once for a task whose info opens once).</summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (infoStayOpen || (theTask.infoOpensOnce && infoWasOpened && !infoText.gameObject.activeSelf)) return;
        infoText.gameObject.SetActive(!infoText.gameObject.activeSelf);
        infoWasOpened = true;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        positionBeforeDrag = transform.localPosition;
        transform.SetAsLastSibling();
    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.localPosition += (Vector3)eventData.delta;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        VIPLPlaceholderHelper from = PlaceholderOf(theTask);
        VIPLPlaceholderHelper to = null;
        foreach (Image image in placeholders)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(image.rectTransform, eventData.position))
            {
                to = image.GetComponent<VIPLPlaceholderHelper>();
                break;
            }
        }
        if (to == null || to == from)
        {
            transform.localPosition = positionBeforeDrag;
        }
        else
        {
            if (to.AttachedTask != null)
            {
                // the card on the chosen place goes to the place this card came from
                foreach (RectTransform other in otherTasks)
                {
                    if (other.GetComponent<VIPLTaskPanelScript>().theTask == to.AttachedTask)
                    {
                        other.localPosition = from.transform.localPosition;
                        break;
                    }
                }
            }
            from.AttachedTask = to.AttachedTask;
            to.AttachedTask = theTask;
            transform.localPosition = to.transform.localPosition;
        }
        onDragDropEnd();
    }

    private VIPLPlaceholderHelper PlaceholderOf(VIPL_Task task)
    {
        foreach (Image image in placeholders)
        {
            VIPLPlaceholderHelper helper = image.GetComponent<VIPLPlaceholderHelper>();
            if (helper.AttachedTask == task) return helper;
        }
        return null;
    }
}
