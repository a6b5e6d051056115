/*
 * Places a Vanquisher turret with a copy of the Engineer's items, spends one stock of the special,
 * then returns to the main state.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace IxneVio.MyEntityStates
{
    public class Vanquisher : BaseState
    {
        public EngiTweaks mainScript = GameObject.Find("BepInEx_Manager").GetComponent<EngiTweaks>();

        public override void OnEnter()
        {
            base.OnEnter();
            if (NetworkServer.active)
            {
                new MasterSummon
                {
                    masterPrefab = mainScript.vanquisherMasterPrefab,
                    position = inputBank.aimOrigin,
                    summonerBodyObject = gameObject,
                    inventoryToCopy = characterBody.inventory
                }.Perform();
            }
            // The SkillDef consumes no stock, so placing the turret spends it here.
            skillLocator.special.DeductStock(1);
            this.outer.SetNextStateToMain();
        }
    }
}
