/*
 * Stress-tests structure building and decay. It gathers every StaticConstructionAttachment and
 * switches structure decay on. Each frame it then picks a random level point, takes the structure
 * cell manager there, and attaches a random static piece unless that manager already holds
 * MaxAttachments.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Testing
{
    public class ConstructionStressTest : Test.ITestCommand
    {
        public int MaxAttachments = 1000;
        public int Damage = 100;
        public float Frequency = 10;

        public IEnumerator Execute(Test context, params object[] args)
        {
            var attachments =
                Singleton<ConstructionAttachmentManager>.Instance.ConstructionAttachments.Where(
                    attachment => attachment is StaticConstructionAttachment).ToList();

            if (attachments.Count == 0)
            {
                context.Log("Failed to find any items!");
                yield break;
            }

            ConstructionManager.StructureDecayEnabled = true;
            ConstructionManager.StructureDecayModifyTime = 1;

            // Main population loop
            while (true)
            {
                // Decay damage and frequency are applied again every frame, so edits to Damage or
                // Frequency take effect while the test runs; both damage components use the same
                // value.
                ConstructionManager.StructureDecayDamage = Vector2.one*Damage;
                ConstructionManager.StructureDecayFrequency = Frequency;

                // Passing false skips the ground raycast, so the point can lie anywhere in the
                // bounds volume, including mid-air.
                Vector3 cellPos = context.GetRandomPointOnLevel(false);

                var sm =
                    Singleton<ConstructionManager>.Instance.GetOrCreateStructureCellManager(cellPos) as
                        StructureManagerServer;

                // Shows the editor renderer of each cell manager the test visits.
                sm.EditorRenderer.enabled = true;

                if (sm.GetAttachmentCount() < MaxAttachments)
                {
                    var attachment =
                        attachments.Random() as
                            StaticConstructionAttachment;

                    var identifier = attachment.Identifier;
                    var type = attachment.LocalAttachmentPointType;

                    var index = Random.Range(0, attachment.LocalAttachmentPoints.Count - 1);

                    sm.AttachPassiveObjectServer(identifier, cellPos, Quaternion.identity,
                        type, index);
                }

                yield return null;
            }
        }
    }
}
