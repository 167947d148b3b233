/*
 * Moves this object along its own up axis at Speed, or at Speed times SpeedMulty while the player
 * is more than MaxDistanceForPlayer above it. It also keeps its x matched to the player's and
 * stops once the player is dead.
 */
using UnityEngine;

public class FollowPlayer : MonoBehaviour
{
    public CharecterController Player;
    public float Speed;
    public float SpeedMulty;
    public float MaxDistanceForPlayer;

    private void Update()
    {
        if (Player.Dead)
        {
            return;
        }
        var playerYDist = Player.transform.position.y - transform.position.y;
        var currentSpeed = playerYDist > MaxDistanceForPlayer ? (Speed * SpeedMulty) : Speed;
        var newPos = transform.position + transform.up * (currentSpeed * Time.deltaTime);
        newPos.x = Player.transform.position.x;
        transform.position = newPos;
    }
}
