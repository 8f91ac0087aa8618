/*
 * Base for menus bound to one machine of type T. It registers the menu under its machine type and
 * opens only for references of that type. Open runs Init once, then stores the reference. OnClose
 * reports each distinct deposited resource id to the quest system once, clears the set and
 * invalidates the reference.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class MachineMenuUI<T> : UIMenu where T : struct, IMachineInstance<T>
{
    protected MachineInstanceRef<T> _myMachineRef = MachineInstanceRef<T>.INVALID_REFERENCE;
    protected HashSet<int> depositedResources = new HashSet<int>();
    protected bool _hasInit;

    public abstract MachineTypeEnum GetMachineEnumType();

    public override GenericMachineInstanceRef GetGenericMachineRef() { return _myMachineRef.AsGeneric(); }

    protected virtual void Init()
    {
        _hasInit = true;
    }
    protected override void RegisterMenu()
    {
        UIManager.instance.RegisterMachineMenu(this, GetMachineEnumType());
    }

    public override void TryOpen(GenericMachineInstanceRef machineRef)
    {
        // References of any other machine type are ignored, so every registered menu can be
        // offered the same reference.
        if (machineRef._typeIndex == GetMachineEnumType())
        {
            Open(machineRef.Cast<T>());
        }
    }

    public virtual void Open(in MachineInstanceRef<T> newMachine)
    {
        if (!_hasInit)
        {
            Init();
        }

        // The inspect sound plays only when the menu was closed, so switching to another machine
        // while open stays silent.
        if (!isOpen)
        {
            Player.instance.audio.inspectMachine.PlayRandomClip(true);
        }
        
        _myMachineRef = newMachine;
    }

    public virtual void Close()
    {
        if (isOpen)
        {
            Player.instance.audio.exitInspectMachine.PlayRandomClip(true);
        }

        UIManager.instance.CloseMenu(this, true);
    }
    public override void OnClose(bool closeCarouselUI = true)
    {
        // The set holds distinct ids, so each deposited resource type counts once per session of
        // the menu.
        foreach(int id in depositedResources)
        {
            PlayerQuestSystem.instance.IncrementResourceDepositedCount(_myMachineRef.typeIndex, id);
        }
        depositedResources.Clear();
        _myMachineRef = MachineInstanceRef<T>.INVALID_REFERENCE;
        base.OnClose(closeCarouselUI);
    }
}
