using UnityEngine;

/// <summary>
/// Companion of AddTargetUIController on the add target button; it holds no behaviour yet.
/// </summary>
public class AddTargetController : MonoBehaviour
{
}
