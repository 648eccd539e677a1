/*
 * Holds one runner's name, transform, speed and active flag, with no behaviour.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class RunningRoles
{
    public string name;
    public Transform trans;
    public float speed;
    public bool bActive;
}
