using UnityEngine;

/// <summary>
/// Spawn and settling physics for pickups, loaded through TunableManager_ListBased.
/// </summary>
public class PickupTunables : ListInterface
{
  public PickupTunableData[] list;

  // When not auto-vacuumed, the 
  //distance the item should be thrown vertically during a spawn
  public float spawnYVelocity = 10; 

  //pickup angular velocity during a spawn
  public float spawnAngularVelocity = 10; 

  // The initial distance the item should be throw from its current spawn position
  public float spawnDirVelocity = 1; 

  // Slow rate at which the dropped items slow down
  public float drag = .5f; 

  public float angularDrag = .5f;

  // After a spawn, immediate pickup by the player is disabled for a little bit
  public float minExistenceTime = 2; 

  // When spawning, the object will start out scaling from zero to full scale
  public float scaleTime = .5f; 

  // How close to not moving is considered standing still
  public float isStationaryDistance = .1f;
  public float isStationaryRotation = .1f;

  // How long we wait to see if the object is stationary before removing the rigid body 
  // This pevents removing the rigid body while they are drifting or rolling
  public float isStationaryTime = 1;

  // If an object with a rigidbody has not settled after this amount of time, remove the rigid body
  //  - this requires that isStationaryDistance/Rotation have been met (at least those)
  // This is okay since at some point, the end user will not be able to tell the difference
  public float maxRigidBodyTime = 10; 

  /// <summary>
  /// Exposes list as object[] for the list-based manager.
  /// </summary>
  public override object[] ListAccess {
    get { return list; }
    // The cast throws unless the assigned array really is a PickupTunableData[].
    set { list = (PickupTunableData[])value; }
  }
}
