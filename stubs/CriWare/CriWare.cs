// Stand-in for the CRI library's scene components, CriWareLibraryInitializer and CriWareErrorHandler, that the sound prefabs carry.
using UnityEngine;

/// <summary>The silent stand-in library needs no start-up, so the component only marks where it sits.</summary>
public class CriWareLibraryInitializer : MonoBehaviour
{
}

/// <summary>The silent stand-in library raises no errors, so there is nothing to handle.</summary>
public class CriWareErrorHandler : MonoBehaviour
{
}
