/*
 * Each time the bot's selector is enabled, it attacks a random attackable hexagon after a random
 * delay between timeToAttack.x and timeToAttack.y seconds.
 */
using Unity.Netcode;
using UnityEngine;

public class BotObjectSelectorController : ObjectSelectorController
{
    [SerializeField] private Vector2 timeToAttack;

    private void OnEnable()
    {
        base.OnEnable();
        Invoke("BotAttack", Random.Range(timeToAttack.x, timeToAttack.y));
    }

    private void BotAttack()
    {
        AttackHexagonServerRpc(attackableHexagons[Random.Range(0, attackableHexagons.Length)].gameObject);
    }
}
