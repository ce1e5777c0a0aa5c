using RoR2;
using UnityEngine;

namespace PatrickMod.Survivors.Patrick.Components
{
    /// <summary>
    /// Exposes mounted-carry state for the separate utility/control split.
    /// </summary>
    public interface IPatrickCarryState
    {
        GameObject heldVictim { get; }
    }
}
