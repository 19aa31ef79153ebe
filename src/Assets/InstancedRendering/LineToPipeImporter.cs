/*
 * Holds a pipe type and a snap-end flag on a GameObject; it has no behaviour.
 */
using UnityEngine;

public class LineToPipeImporter : MonoBehaviour
{
	public PipeType pipeType;

	public bool snapEnd;
}
