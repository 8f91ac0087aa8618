/*
 * The client reports a quest step it detected locally, and the host forwards it to
 * PlayerQuestSystem. The meaning of extraData depends on the step: a resource id for UseTool, a
 * QuestMenus value for OpenMenu, and unused otherwise. Its payload is an EmptyNetworkInfo, so
 * peers replay nothing from it.
 */
using System;
using UnityEngine;

[Serializable]
public class QuestStatusAction : NetworkAction
{
    public enum ClientAuthQuests { Walk, Sprint, Jump, Look, UseTool, OpenMenu }
    public enum QuestMenus { Log, Journal, Research, Crafting, DataBank, Map, Power }
    public ClientAuthQuests questCompleted;
    /// <summary>
    /// Only read for UseTool and OpenMenu.
    /// </summary>
    public int extraData;

    public EmptyNetworkInfo info = new EmptyNetworkInfo();
    public QuestStatusAction() : base(NetworkAction.NetworkActionType.Quest)
    {

    }

    public override NetworkActionInfo GetInfo()
    {
        return info;
    }

    public override bool ProcessOnHost(Mirror.NetworkConnectionToClient sender)
    {
        switch (questCompleted)
        {
            case ClientAuthQuests.Walk:
                PlayerQuestSystem.instance.OnWalk();
                break;
            case ClientAuthQuests.Sprint:
                PlayerQuestSystem.instance.OnSprint();
                break;
            case ClientAuthQuests.Jump:
                PlayerQuestSystem.instance.OnJump();
                break;
            case ClientAuthQuests.Look:
                PlayerQuestSystem.instance.OnLookAround();
                break;
            case ClientAuthQuests.UseTool:
                // The direct cast throws if the id resolves to a resource that is not an
                // EquippableResourceInfo.
                PlayerQuestSystem.instance.OnUseTool((EquippableResourceInfo)SaveState.GetResInfoFromId(extraData));
                break;
            case ClientAuthQuests.OpenMenu:
                // QuestMenus has seven members (0 to 6), so extraData 2 opens Research while 7 is
                // rejected.
                if (Enum.IsDefined(typeof(QuestMenus), extraData))
                {
                    PlayerQuestSystem.instance.OnOpenMenu((QuestMenus)extraData);
                }
                else
                {
                    return false;
                }
                break;
            default:
                break;
        }
        // Every quest other than an out-of-range OpenMenu counts as accepted.
        return true;
    }

    public override string ToString()
    {
        return "QuestStatusAction: quest: " + questCompleted.ToString();
    }
}
