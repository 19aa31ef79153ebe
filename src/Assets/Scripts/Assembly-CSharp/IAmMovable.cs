/*
 * Describes objects that expose a prop handle and a game object; by default they are not
 * stackable, not super-accessible, and can be deleted via move.
 */
using UnityEngine;

public interface IAmMovable
{
    public bool isStackable => false;

    PropHandle GetHandle();

    GameObject GetGameObject();

    bool isSuperAccessable()
    {
        return false;
    }

    bool CanBeDeletedViaMove()
    {
        return true;
    }
}
