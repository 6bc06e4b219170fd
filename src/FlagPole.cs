/*
 * Adds nothing to Additional and works purely as that base part.
 */
using UnityEngine;

public class FlagPole : Additional
{

}
