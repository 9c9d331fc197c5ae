using UnityEngine;

namespace SelvaNex
{
    /// <summary>
    /// The pivots of a character built by VoxelFactory.BuildCharacter, which the game poses:
    /// root (facing) > hips > legs and torso > head and arms > hands.
    /// </summary>
    public class CharacterModel
    {
        public Transform root, hips, torso, head;
        public Transform armL, armR, handL, handR;
        public Transform legL, legR;
        public Renderer[] renderers = new Renderer[0];

        /// <summary>Gathers every renderer under root again, after parts were added to the rig.</summary>
        public void CollectRenderers()
        {
            renderers = root.GetComponentsInChildren<Renderer>(true);
        }
    }
}
