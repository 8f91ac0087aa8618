/*
 * Destructible subtype that adds no members and inherits everything unchanged.
 */
using UnityEngine;

public class DestructibleFrill : Destructible
{
}
