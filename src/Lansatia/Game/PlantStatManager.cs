/*
 * Network-destroys a plant on the server when its entity stats report death or overheating. Only
 * the server subscribes to EntityStats events and acts on them, and DieServer's Dead guard makes
 * the destroy happen at most once.
 */
using UnityEngine;
using uLink;
using Lansatia;

namespace Lansatia.Game
{
    public class PlantStatManager:HurtMonoBehavior
    {

        /// <summary>
        /// Once DieServer sets this, later Die or Overheat events and repeated DieServer calls do
        /// nothing.
        /// </summary>
        public bool Dead;
        private EntityStats _stats;
        public bool CheckProximity;
        public Collider[] SelfColliders;
        public float RequiredSpace = 1.0f;
        public float ThinkSpeed = 10.0f;
        public void Awake()
        {
            if(uLink.Network.isServer)
            {
                _stats = GetComponent<EntityStats>();
                _stats.OnEventPublished += StatsOnEventPublished;
            }
        }
        
        private void OnNetInstantiate()
        {
            Dead = false;
        }

        private void StatsOnEventPublished( EntityEventData eventData, EntityEffectSourceData sourceData)
        {
            if (!uLink.Network.isServer)
                return;

            IEventTypeEventData eventTypeEventData = eventData as IEventTypeEventData;
            if(eventTypeEventData != null)
            {
                if(!Dead)
                {
                    // Dying and overheating are both fatal.
                    if(eventTypeEventData.EventType == EEntityEventType.Die || eventTypeEventData.EventType == EEntityEventType.Overheat)
                    {
                        DieServer();
                    }
                }
            }
        }

        private void DieServer()
        {
            // Checked again here so that a direct call cannot network-destroy the object a second
            // time.
            if (Dead)
                return;
            Dead = true;
            Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
        }
    }
}
