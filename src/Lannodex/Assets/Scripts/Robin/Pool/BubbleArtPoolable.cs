/*
 * Minimal IPoolable whose spawn and despawn hooks do nothing; its persist flag is a plain
 * auto-property, not a serialized field.
 */
using Trello;
using FullInspector;
using UnityEngine;

public class BubbleArtPoolable : MonoBehaviour, IPoolable {
    public bool shouldPersistInPool { get; set; }

    public GameObject prefab { get; set; }

    GameObject IPoolable.gameObject { get { return gameObject; } }

    public virtual void OnDespawn() { }

    public virtual void OnSpawn() { }
}
