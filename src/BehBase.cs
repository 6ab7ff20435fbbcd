using UnityEngine;
using System;
/// <summary>
/// Behaviour run by a BehaviorManager on behalf of m_character. Its gameObject and transform
/// properties hide MonoBehaviour's own, so inside behaviours they refer to the character, not to
/// the object this component sits on.
/// </summary>
public class BehBase : MonoBehaviour
{
    public   BehaviorManager    manager;
    public   Character          m_character;
    private  ZombieBase         m_zombieBase;

    private  GameObject         m_childGob;
    private  BehaviorManager    m_childBehMgr;
    
    /// <summary>
    /// Return the current ZombieBase object
    /// </summary>
    public ZombieBase zombieBase
    {
        get {
            if(m_zombieBase == null)
            {
                // Cached cast. It stays null when the character is not a ZombieBase, and the cast
                // is retried on every read while it is null.
                m_zombieBase = m_character as ZombieBase;
            }
            return m_zombieBase;
        }
    }
    /// <summary>
    /// Return the child behavior
    /// </summary>
    public BehBase child    
    {
        get {
            // Null when no child has been started or after StopChildBehavior.
            return m_childBehMgr ? m_childBehMgr.GetCurrentBehavior() : null;
        }
    }
    public BehaviorManager childBehaviorManager
    {
        get { return m_childBehMgr; }
    }

    public GameObject gameObject
    {
        get { 
            return m_character ? m_character.gameObject : null;
        }
    }

    public Transform transform 
    {
        get
        {
            return m_character ? m_character.transform : null;
        }
    }


    //
    // Implement in derived behaviors
    //
    public virtual void OnEnter(BehBase last, System.Object obj){}
    public virtual void OnExit(BehBase next){}

    /// <summary>
    /// Makes the current behavior stop executing.
    /// </summary>
    public void Kill(){
        manager.StopCurrentBehavior();
    }

    /// <summary>
    /// Override me for your behavior implementation.
    /// </summary>
    public virtual void BatonUpdate(){}

    // Override me to return true when behavior is complete.
    public virtual bool isDone(){
        return false;
    }

    /// <summary>
    /// Override me to override the damage done to various health containers.
    /// </summary>
    /// <param name="damage">Damage.</param>
    /// <param name="info"> DamageInfo we are taking</param>
    public virtual void OnTakeDamage(float damage, DamageInfo info){}

    public virtual bool CanDoKnockDown()
    {
        return true;
    }

    /// <summary>
    /// Stops and destroys any child so it never outlives this behaviour. This does nothing when no
    /// child exists.
    /// </summary>
    protected void OnDestroy()
    {       
        //
        // Always clean up your children
        //
        StopChildBehavior();
    }
    


    /* 
     * starts a child behavior greater than the current behavior and ties it to our lifetime
     */
    public T StartChildBehavior<T>() where T : BehBase
    {
        return StartChildBehavior<T>(null);
    }

    public T StartChildBehavior<T>(System.Object obj) where T : BehBase
    {
        if(m_childGob == null)
        {
            m_childGob = new GameObject("BehChild");
            // Parented to this component's own object (base.gameObject), not to the character, so
            // it is torn down along with this behaviour.
            m_childGob.transform.parent = base.gameObject.transform;
            m_childBehMgr = m_childGob.AddComponent<BehaviorManager>();
            // The child manager drives the same character, so child behaviours move and act on it
            // too.
            m_childBehMgr.m_character = this.m_character;
        }

        // Only one child manager exists. Starting another child switches its current behaviour
        // instead of stacking a second one.
        return m_childBehMgr.SwitchToBehavior<T>(obj);
    }

    /* 
     * returns the current child behavior
     */
    public BehBase GetChildBehavior()
    {
        return child;
    }
    /*
     * kills the current child behavior
     */
    public void StopChildBehavior()
    {
        if (m_childGob)
        {
            // The current child is stopped before its object is destroyed, and both references are
            // cleared so a later start builds a fresh child.
            m_childBehMgr.StopCurrentBehavior();
            Destroy(m_childGob);
            m_childGob = null;
            m_childBehMgr = null;
        }
    }
}
