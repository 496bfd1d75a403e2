/*
 * Attaches pointer enter and exit handlers to its object at startup and forwards them to the
 * TooltipManager on the root object. On enter the manager shows this object's tooltip data; on
 * exit it hides the tooltip. Disabling the object also hides it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class Tooltip : MonoBehaviour
{
    TooltipManager tooltipMgr;
    public TooltipUI.TooltipData myData;
     
    void Start()
    {
        Initialize();
    }

    private void Initialize()
    {
        // Looked up on the root object, so the root of the hierarchy must carry a TooltipManager.
        tooltipMgr = transform.root.gameObject.GetComponent<TooltipManager>();

        // Adds a new EventTrigger each time Initialize runs; both of its entries route through the
        // handlers below.
        EventTrigger trigger = gameObject.AddComponent<EventTrigger>();
        trigger.triggers = new List<EventTrigger.Entry>();

        #region Pointer Enter
        EventTrigger.TriggerEvent onEnter = new EventTrigger.TriggerEvent();
        EventTrigger.Entry onEnterEntry = new EventTrigger.Entry();
        onEnter.AddListener((eventData) => { OnPointerEnter(eventData); });
        onEnterEntry.eventID = EventTriggerType.PointerEnter;
        onEnterEntry.callback = onEnter;
        trigger.triggers.Add(onEnterEntry);
        #endregion

        #region Pointer Exit
        EventTrigger.TriggerEvent onExit = new EventTrigger.TriggerEvent();
        EventTrigger.Entry onExitEntry = new EventTrigger.Entry();
        onExit.AddListener((eventData) => { OnPointerExit(eventData); });
        onExitEntry.eventID = EventTriggerType.PointerExit;
        onExitEntry.callback = onExit;
        trigger.triggers.Add(onExitEntry);
        #endregion
    }

    public void OnPointerEnter(BaseEventData data)
    {
        tooltipMgr.OnTooltipEnter( myData );
    }

    public void OnPointerExit(BaseEventData data)
    {
        tooltipMgr.OnTooltipExit();
    }

    public void OnDisable()
    {
        // Null if the object is disabled before Start has run or if the root has no
        // TooltipManager.
        if (tooltipMgr != null)
        {
            tooltipMgr.OnTooltipExit();
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
