/*
 * Abstract VioController subtype that adds no members of its own.
 */
using UnityEngine;

public abstract class NoVioController : VioController
{
}
