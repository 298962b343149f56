/*
 * Moves players across the pitch each frame and drives the animation that matches how they move.
 * Each Update and Move method flattens the destination to y = 0 and steps the transform with
 * Vector3.MoveTowards by speed times Time.deltaTime. They also feed movement_x and movement_y
 * blend values to the Animator and return true once the position exactly equals the destination,
 * so callers repeat them every frame until then. The remaining methods are helpers: speed and
 * reachability checks, wing channel areas, score zone queries, turn triggers and a marking
 * position.
 */
using System;
using UnityEngine;
using Assets.Scripts.Simulation;
using System.Linq;
using System.Collections.Generic;

public class PlayerNavigationSys
{
	public enum eChannelSpace
    {
	    eChannelNone = 0,
	    eChannelLeft,
	    eChannelRight
	}

    /// <summary>
    /// Serves both as the y centre of the channel bounds and as the damping time passed to every
    /// Animator.SetFloat call here.
    /// </summary>
    private const float m_strafeDistance = 0.1f;

    /// <summary>
    /// Returns the speed needed to cover the straight-line distance in t seconds, capped at
    /// MaxSpeed. Example: 10 units in 2 seconds gives 5, which becomes 4 if MaxSpeed is 4. With t
    /// of 0 and a non-zero distance the division gives infinity, which the cap turns into MaxSpeed.
    /// </summary>
    public static float ComputePlayerSpeedToDestination(PlayerEntity entity, Vector3 destination, float t)
    {
        var dist = Vector3.Distance(entity.transform.position, destination);
        var speed = dist / t;

        if(speed > entity.MaxSpeed)
        {
            speed = entity.MaxSpeed;
        }

        return speed;

    }
	
	/// <summary>
	/// Each channel is a quarter of the pitch width wide and half its length long. Centred at 0.75
	/// of the x extent, it spans from half the extent to the edge, for example x 15 to 30 when the
	/// extent is 30. Team 0 gets the positive z half and other ids the negative half; any value
	/// other than left yields the right channel.
	/// </summary>
	public static Bounds GetChannelBounds(int teamId, Pitch pitch, eChannelSpace eSpace)
    {
	    var channelSize = new Vector3(pitch.Bounds.extents.x * 0.5f, 0f, pitch.Bounds.extents.z);
	    if (eSpace == eChannelSpace.eChannelLeft)
	    {
		    if (teamId == 0)
		    {
				return new Bounds(new Vector3(-pitch.Bounds.extents.x * 0.75f, m_strafeDistance, pitch.Bounds.extents.z * 0.5f), channelSize);
		    }
		    return new Bounds(new Vector3(-pitch.Bounds.extents.x * 0.75f, m_strafeDistance, -pitch.Bounds.extents.z * 0.5f), channelSize);
	    }
	    
		if (teamId == 0)
		{
			return new Bounds(new Vector3(pitch.Bounds.extents.x * 0.75f, m_strafeDistance, pitch.Bounds.extents.z * 0.5f), channelSize);
		}
		return new Bounds(new Vector3(pitch.Bounds.extents.x * 0.75f, m_strafeDistance, -pitch.Bounds.extents.z * 0.5f), channelSize);
    }

	/// <summary>
	/// Builds the same channel shapes at y 0, but picks the z half from the sign of the team's own
	/// goal position: a goal at negative z means the positive z half is checked. The left channel
	/// is tested before the right.
	/// </summary>
	public static eChannelSpace IsPlayerInChannelBounds(PlayerEntity entity)
    {
	    var pitch = entity.Pitch;
	    var channelSize = new Vector3(pitch.Bounds.extents.x * 0.5f, 0f, pitch.Bounds.extents.z);
	    if (entity.Team.GoalPosition.z < 0f)
	    {
		    var leftChannel = new Bounds(new Vector3(-pitch.Bounds.extents.x * 0.75f, 0f, pitch.Bounds.extents.z * 0.5f), channelSize);
		    var rightChannel = new Bounds(new Vector3(pitch.Bounds.extents.x * 0.75f, 0f, pitch.Bounds.extents.z * 0.5f), channelSize);
		    
		    if (leftChannel.Contains(entity.transform.position))
		    {
			    return eChannelSpace.eChannelLeft;
		    }
		    if (rightChannel.Contains(entity.transform.position))
		    {
			    return eChannelSpace.eChannelRight;
		    }
	    }
	    else
	    {
		    var leftChannel = new Bounds(new Vector3(-pitch.Bounds.extents.x * 0.75f, 0f, -pitch.Bounds.extents.z * 0.5f), channelSize);
		    var rightChannel = new Bounds(new Vector3(pitch.Bounds.extents.x * 0.75f, 0f, -pitch.Bounds.extents.z * 0.5f), channelSize);
		    if (leftChannel.Contains(entity.transform.position))
		    {
			    return eChannelSpace.eChannelLeft;
		    }
		    if (rightChannel.Contains(entity.transform.position))
		    {
			    return eChannelSpace.eChannelRight;
		    }
	    }

	    return eChannelSpace.eChannelNone;
    }
	
	public static List<PlayerEntity> GetPlayersInScoreZone(TeamEntity team)
    {
	    return team.Players.Where(p => p.IsInScoreZone).ToList();
    }
	
	/// <summary>
	/// Stops at the first player found in the zone, without building a list.
	/// </summary>
	public static bool AnyPlayerInScoreZone(TeamEntity team)
    {
	    return team.Players.Any(p => p.IsInScoreZone);
    }

	/// <summary>
	/// Returns false without triggering anything when the player stands exactly on the destination
	/// or moves at no more than a third of MaxSpeed. Otherwise it picks a clip from the angle to
	/// the target: dot above 0.707 gives turn45, above 0 gives turn90, above -0.707 gives turn135,
	/// and anything else gives turn180.
	/// </summary>
	public static bool TriggerPlayerEntityTurn(PlayerEntity entity, Vector3 destination, float speed)
    {
	    if (entity.transform.position.x == destination.x)
	    {
		    if (entity.transform.position.y == destination.y)
		    {
			    if (entity.transform.position.z == destination.z)
			    {
				    return false;
			    }
		    }
	    }

	    destination.y = 0.0f;

	    var speedAmount = speed / entity.MaxSpeed;
	    var targetDir = (destination - entity.transform.position).normalized;
	    var dotP = Vector3.Dot(entity.transform.forward, targetDir);
	    if (speedAmount > 0.33f)
	    {
		    if (dotP > 0.707f)
		    {
			    // In Unity's left-handed axes, a negative y in forward cross target means the
			    // target lies to the left. For example, forward (0,0,1) and target (1,0,0) give y
			    // = 1, which is a right turn.
			    if (Vector3.Cross(entity.transform.forward, targetDir).y < 0f)
			    {					
				    entity.Animator.SetTrigger(Assets.Scripts.Simulation.AnimationHashController.GetHashID("plyr_turn45_l"));
					return true;
			    }
			    else
			    {
				    entity.Animator.SetTrigger(Assets.Scripts.Simulation.AnimationHashController.GetHashID("plyr_turn45_r"));
					return true;
			    }
		    }
		    else if (dotP > 0.0f)
		    {
			    if (Vector3.Cross(entity.transform.forward, targetDir).y < 0f)
			    {					
				    entity.Animator.SetTrigger(Assets.Scripts.Simulation.AnimationHashController.GetHashID("plyr_turn90_l"));
					return true;
			    }
			    else
			    {
				    entity.Animator.SetTrigger(Assets.Scripts.Simulation.AnimationHashController.GetHashID("plyr_turn90_r"));
					return true;
			    }
		    }
		    else if (dotP > -0.707f)
		    {
			    if (Vector3.Cross(entity.transform.forward, targetDir).y < 0f)
			    {					
				    entity.Animator.SetTrigger(Assets.Scripts.Simulation.AnimationHashController.GetHashID("plyr_turn135_l"));
					return true;
			    }
			    else
			    {
				    entity.Animator.SetTrigger(Assets.Scripts.Simulation.AnimationHashController.GetHashID("plyr_turn135_r"));
					return true;
			    }
		    }
		    else
		    {
			    if (Vector3.Cross(entity.transform.forward, targetDir).y < 0f)
			    {					
				    entity.Animator.SetTrigger(Assets.Scripts.Simulation.AnimationHashController.GetHashID("plyr_turn180_l"));
					return true;
			    }
			    else
			    {
				    entity.Animator.SetTrigger(Assets.Scripts.Simulation.AnimationHashController.GetHashID("plyr_turn180_r"));
					return true;
			    }
		    }
	    }

		return false;
    }

	/// <summary>
	/// Steps directly only when the target is within about 45 degrees ahead and the speed is
	/// between zero and a third of MaxSpeed. Anything else is handed to MoveForwardOverSpeed with
	/// waitForTurn false, and its result is returned.
	/// </summary>
	public static bool UpdatePlayerEntityPositionForward(PlayerEntity entity, Vector3 destination, float speed)
    {
	    destination.y = 0.0f;

	    var speedAmount = speed / entity.MaxSpeed;
	    var targetDir = (destination - entity.transform.position).normalized;
	    var dotP = Vector3.Dot(entity.transform.forward, targetDir);
	    if(dotP > 0.707f && speedAmount > 0f && speedAmount < 0.33f)
	    {
		    entity.transform.position = Vector3.MoveTowards(entity.transform.position, destination, speed * Time.deltaTime);
		    
		    if (Vector3.Cross(entity.transform.forward, targetDir).y < 0f)
		    {
			    // movement_x carries the signed dot product, negative when the target is to the
			    // left; movement_y grows toward 0.33 as the target lies more directly ahead.
			    entity.Animator.SetFloat("movement_x", -dotP, m_strafeDistance, Time.deltaTime);
			    entity.Animator.SetFloat("movement_y", 0.33f * Mathf.Abs(dotP), m_strafeDistance, Time.deltaTime);
		    }
		    else
		    {
			    entity.Animator.SetFloat("movement_x", dotP, m_strafeDistance, Time.deltaTime);
			    entity.Animator.SetFloat("movement_y", 0.33f * Mathf.Abs(dotP), m_strafeDistance, Time.deltaTime);
		    }
	    }
	    else
	    {
		    return entity.MoveForwardOverSpeed(destination, speed, false);
	    }

	    // MoveTowards never overshoots, so the last step lands exactly on the destination and this
	    // exact comparison then succeeds.
	    if (entity.transform.position.x == destination.x)
	    {
		    if (entity.transform.position.y == destination.y)
		    {
			    if (entity.transform.position.z == destination.z)
			    {
				    return true;
			    }
		    }
	    }
	    return false;
    }

	
	/// <summary>
	/// Chooses strafing, backpedalling or MoveForwardOverSpeed from the angle to the target and the
	/// fraction of MaxSpeed. A target ahead below 0.33 gives a sideways or forward step. A target
	/// behind below 0.66 gives a backpedal with negative movement_y. A target more than 135 degrees
	/// behind, between 0.66 and 1, gives a faster backpedal. All other cases, including speeds at
	/// or over MaxSpeed, go to MoveForwardOverSpeed.
	/// </summary>
	public static bool UpdatePlayerEntityPosition(PlayerEntity entity, Vector3 destination, float speed, bool waitForTurn = false)
	{
		destination.y = 0.0f;

		var speedAmount = speed / entity.MaxSpeed;
		var targetDir = (destination - entity.transform.position).normalized;
		var dotP = Vector3.Dot(entity.transform.forward, targetDir);
		if (dotP > 0.0f)
		{
			if (speedAmount < 0.33f)
			{
				// Between 45 and 90 degrees off, movement_x is pinned to a full side-step and
				// movement_y rises with the dot product. For example, dot 0.5 gives 0.5 / 0.707 =
				// 0.71, so movement_y is about 0.23.
				if (dotP < 0.707f)
				{
                    entity.transform.position = Vector3.MoveTowards(entity.transform.position, destination, speed * Time.deltaTime);

                    float remappedDP = Mathf.Abs(dotP) / 0.707f;
                    if (Vector3.Cross(entity.transform.forward, targetDir).y < 0f)
					{
						entity.Animator.SetFloat("movement_x", -1f, m_strafeDistance, Time.deltaTime);
						entity.Animator.SetFloat("movement_y", 0.33f * remappedDP, m_strafeDistance, Time.deltaTime);
					}
					else
					{
						entity.Animator.SetFloat("movement_x", 1f, m_strafeDistance, Time.deltaTime);
						entity.Animator.SetFloat("movement_y", 0.33f * remappedDP, m_strafeDistance, Time.deltaTime);
					}
				}
				else
				{
                    entity.transform.position = Vector3.MoveTowards(entity.transform.position, destination, speed * Time.deltaTime);
                    
                    // Within 45 degrees, movement_y stays at 0.33 and movement_x shrinks toward 0
                    // as the target straightens out. For example, dot 0.85 gives 0.15 / 0.293 =
                    // 0.51.
                    float remappedDP = (1f - Mathf.Abs(dotP)) / (1f - 0.707f);
                    if (Vector3.Cross(entity.transform.forward, targetDir).y < 0f)
					{
						entity.Animator.SetFloat("movement_x", -remappedDP, m_strafeDistance, Time.deltaTime);
						entity.Animator.SetFloat("movement_y", 0.33f, m_strafeDistance, Time.deltaTime);
					}
					else
					{
						entity.Animator.SetFloat("movement_x", remappedDP, m_strafeDistance, Time.deltaTime);
						entity.Animator.SetFloat("movement_y", 0.33f, m_strafeDistance, Time.deltaTime);
					}
				}
				
				// Turns the body toward the ball rather than the destination, so the player keeps
				// facing the ball while moving. Scaling by speedAmount leaves the atan2 yaw
				// unchanged but shrinks the local z used as the lerp factor, which Mathf.Lerp
				// clamps, giving rates from 180 to 360. yaw is in radians and Rotate takes
				// degrees: a ball 90 degrees to the right gives yaw 1.571 and f 0, so a 0.02
				// second frame turns about 5.7 degrees.
				var ballTargetDir = (entity.Ball.transform.position - entity.transform.position).normalized;
				var relativeBallTargetDir = entity.transform.InverseTransformDirection(ballTargetDir * speedAmount);
				float yaw = Mathf.Atan2(relativeBallTargetDir.x, relativeBallTargetDir.z);
				var f = relativeBallTargetDir.z;
				var lerpSpeed = Mathf.Lerp(180f, 360f, f);
				if(!waitForTurn)
				{
					entity.transform.Rotate(0.0f, yaw * lerpSpeed * Time.deltaTime, 0.0f);
				}
            }
			else
			{
				return entity.MoveForwardOverSpeed(destination, speed, waitForTurn);
			}
		}
		else if(speedAmount < 0.66f)
        {
			// A target up to 135 degrees behind mirrors the forward strafe, with movement_y made
			// negative for a backward step.
			if (dotP > -0.707f)
			{
				entity.transform.position = Vector3.MoveTowards(entity.transform.position, destination, speed * Time.deltaTime);

                float remappedDP = Mathf.Abs(dotP) / 0.707f;
                if (Vector3.Cross(entity.transform.forward, targetDir).y < 0f)
				{
					entity.Animator.SetFloat("movement_x", -1f, m_strafeDistance, Time.deltaTime);
					entity.Animator.SetFloat("movement_y", -0.33f * remappedDP, m_strafeDistance, Time.deltaTime);
				}
				else
				{
					entity.Animator.SetFloat("movement_x", 1f, m_strafeDistance, Time.deltaTime);
					entity.Animator.SetFloat("movement_y", -0.33f * remappedDP, m_strafeDistance, Time.deltaTime);
                }
			}
			else
			{
				entity.transform.position = Vector3.MoveTowards(entity.transform.position, destination, speed * Time.deltaTime);

				float remappedDP = (1f - Mathf.Abs(dotP)) / (1f - 0.707f);
				if (Vector3.Cross(entity.transform.forward, targetDir).y < 0f)
				{
					entity.Animator.SetFloat("movement_x", -remappedDP, m_strafeDistance, Time.deltaTime);
					entity.Animator.SetFloat("movement_y", -0.33f, m_strafeDistance, Time.deltaTime);
				}
				else
				{
					entity.Animator.SetFloat("movement_x", remappedDP, m_strafeDistance, Time.deltaTime);
					entity.Animator.SetFloat("movement_y", -0.33f, m_strafeDistance, Time.deltaTime);
				}
			}
			
			var ballTargetDir = (entity.Ball.transform.position - entity.transform.position).normalized;
			var relativeBallTargetDir = entity.transform.InverseTransformDirection(ballTargetDir * speedAmount);
			float yaw = Mathf.Atan2(relativeBallTargetDir.x, relativeBallTargetDir.z);
			var f = relativeBallTargetDir.z;
			var lerpSpeed = Mathf.Lerp(180f, 360f, f);
			if(!waitForTurn)
			{
				entity.transform.Rotate(0.0f, yaw * lerpSpeed * Time.deltaTime, 0.0f);
			}
		}
		else if(speedAmount >= 0.66f && speedAmount < 1f)
        {
			// In this speed band, only a target more than 135 degrees behind is backpedalled, at
			// movement_y -0.66; any other target runs forward via MoveForwardOverSpeed.
			if (dotP < -0.707f)
			{
				entity.transform.position = Vector3.MoveTowards(entity.transform.position, destination, speed * Time.deltaTime);

                float remappedDP = (1f - Mathf.Abs(dotP)) / (1f - 0.707f);
                if (Vector3.Cross(entity.transform.forward, targetDir).y < 0f)
				{
					entity.Animator.SetFloat("movement_x", -remappedDP, m_strafeDistance, Time.deltaTime);
					entity.Animator.SetFloat("movement_y", -0.66f, m_strafeDistance, Time.deltaTime);
				}
				else
				{
					entity.Animator.SetFloat("movement_x", remappedDP, m_strafeDistance, Time.deltaTime);
					entity.Animator.SetFloat("movement_y", -0.66f, m_strafeDistance, Time.deltaTime);
                }
				
				var ballTargetDir = (entity.Ball.transform.position - entity.transform.position).normalized;
				var relativeBallTargetDir = entity.transform.InverseTransformDirection(ballTargetDir * speedAmount);
				float yaw = Mathf.Atan2(relativeBallTargetDir.x, relativeBallTargetDir.z);
				var f = relativeBallTargetDir.z;
				var lerpSpeed = Mathf.Lerp(180f, 360f, f);
				if (!waitForTurn)
				{
					entity.transform.Rotate(0.0f, yaw * lerpSpeed * Time.deltaTime, 0.0f);
                }
            }
			else
			{
				return entity.MoveForwardOverSpeed(destination, speed, waitForTurn);
			}
		}
		else
		{
			return entity.MoveForwardOverSpeed(destination, speed, waitForTurn);
		}

		if (entity.transform.position.x == destination.x)
        {
			if (entity.transform.position.y == destination.y)
            {
				if (entity.transform.position.z == destination.z)
                {
					return true;
                }
            }
        }
		return false;
	}

	/// <summary>
	/// Uses the same distance over time as ComputePlayerSpeedToDestination; needing exactly
	/// MaxSpeed still counts as in time.
	/// </summary>
	public static bool CanGetToDestinationInTime(PlayerEntity entity, Vector3 destination, float t)
    {
		var dist = Vector3.Distance(entity.transform.position, destination);
		var speed = dist / t;

		if(speed > entity.MaxSpeed)
        {
			return false;
        }

		return true;
    }

	/// <summary>
	/// Requires MarkPlayer to be set. It offsets the marked player's position along the forward
	/// axis of that player's team goal transform. Defenders stand two radii plus 1 - Defense / 10
	/// away, so radius 0.5 and Defense 8 give 1 + 0.2 = 1.2. Other positions use three radii plus a
	/// random 0 to 1.
	/// </summary>
	public static Vector3 GetGoalSideMarkerPosition(PlayerEntity e)
    {
	    var targetPlayer = e.MarkPlayer;

	    Vector3 destinationPos;
	    if (e.PlayerPositionType == PlayerPosition.DEF)
	    {
		    var relativeStat = 1f - e.PlayerInstance.Defense/10f;
		    destinationPos = targetPlayer.transform.position + e.MarkPlayer.Team.GoalTransform.forward * (targetPlayer.Radius*2f + relativeStat);
	    }
	    else
	    {
		    destinationPos = targetPlayer.transform.position + e.MarkPlayer.Team.GoalTransform.forward * (targetPlayer.Radius * 3f + UnityEngine.Random.Range(0f, 1f));
	    }

	    // Shifts the point one radius toward x = 0, then clamps it inside the pitch and puts it on
	    // the ground.
	    if (targetPlayer.transform.position.x > 0)
	    {
		    destinationPos.x -= targetPlayer.Radius;
	    }
	    else
	    {
		    destinationPos.x += targetPlayer.Radius;
	    }

	    destinationPos.x = Mathf.Clamp(destinationPos.x, targetPlayer.Pitch.Bounds.min.x, targetPlayer.Pitch.Bounds.max.x);
	    destinationPos.z = Mathf.Clamp(destinationPos.z, targetPlayer.Pitch.Bounds.min.z, targetPlayer.Pitch.Bounds.max.z);
	    destinationPos.y = 0f;
	    return destinationPos;
    }

	/// <summary>
	/// Turns toward the destination itself, skipping rotation for goalkeepers, then steps toward
	/// it. movement_x is set to the speed fraction while moving and damped back to 0 on arrival;
	/// with the default speed of 1 and a MaxSpeed of 5 it is 0.2.
	/// </summary>
	public static bool MoveOverSpeed(PlayerEntity entity, Vector3 destination, float speed = 1f )
	{
		destination.y = 0.0f;

		var speedAmount = speed / entity.MaxSpeed;
		var targetDir = (destination - entity.transform.position).normalized * speedAmount;
		var relativeW = entity.transform.InverseTransformDirection(targetDir);
		float yaw = Mathf.Atan2(relativeW.x, relativeW.z);
		var f = relativeW.z;
		var lerpSpeed = Mathf.Lerp(180f, 360f, f);
		if(!entity.IsGKP)
		{
			entity.transform.Rotate(0.0f, yaw * lerpSpeed * Time.deltaTime, 0.0f);
		}

        entity.transform.position = Vector3.MoveTowards(entity.transform.position, destination, speed * Time.deltaTime);

        if (entity.transform.position.x == destination.x)
        {
			if (entity.transform.position.y == destination.y)
            {
				if (entity.transform.position.z == destination.z)
                {
					entity.Animator.SetFloat("movement_x", 0f, m_strafeDistance, Time.deltaTime);
					return true;
                }
            }
        }

		entity.Animator.SetFloat("movement_x", speedAmount, m_strafeDistance, Time.deltaTime);

		return false;
	}
}
