/*
 * Abstract player character type; adds no members to Character.
 */
using Common;
using valdetix.Sys;
using Oblanix.Playground.Cubes;
using UnityEngine;

namespace Oblanix.Entities.Characters
{
    public abstract class PlayerCharacter : Character
    {
    }
}
