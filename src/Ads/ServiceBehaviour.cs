/*
 * Activation fetches the FacebookStoreBridge service, adds it as a child and keeps it. Setup then
 * loads the inventory once, registers this behaviour with that bridge, and only then runs base
 * setup.
 */
using UnityEngine;
using H;
using Startup;

namespace Ads
{
public class ServiceBehaviour : GameBehaviourBase
{
    public override void Setup()
    {
        LoadInventory();
        this.storeBridge.Register(this);
        base.Setup();
    }

    public override void OnActivate()
    {
        base.OnActivate();
        FacebookStoreBridge bridge = SceneState.GetService<FacebookStoreBridge>();
        AddChild(bridge);
        this.storeBridge = bridge;
    }
    
    private void LoadInventory()
    {
        if (null == this.inventory)
        {
            this.inventory = InAppInventory.Load(this, App2.StringTable.Lookup("b"));
        }
    }
}
}
