/*
 * Common contract that Generator and PrisonerCage implement so that attackers can damage them.
 */
using UnityEngine;
using UnityEngine.AI;

namespace RALMELIO
{
    public interface IDamageable
    {
        bool IsAlive { get; }
        Vector3 Position { get; }
        void TakeDamage(float amount, DamageType type, Object source);
    }
}
