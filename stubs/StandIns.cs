// Not a stand-in itself: starts the stand-ins' static state afresh (hooks, instance lists, chat,
// ping indicators, pending reveals, question marks, clock), as a new game process would.
// For the tests, which run one at a time.

public static class StandIns
{
    public static void Reset()
    {
        On.RoR2.ChestRevealer.fixedUpdateHooks.Clear();
        On.RoR2.ChestRevealer.staticFixedUpdateHooks.Clear();
        RoR2.InstanceTracker.instances.Clear();
        RoR2.CharacterMaster.readOnlyInstancesList.Clear();
        RoR2.CameraRigController.readOnlyInstancesList.Clear();
        RoR2.Chat.messages.Clear();
        RoR2.ChestRevealer.reset();
        RoR2.UI.PingIndicator.instancesList.Clear();
        UnityEngine.Time.fixedTime = 0f;
    }
}
