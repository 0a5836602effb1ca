/*
 * When any trigger enters, finds every collider overlapping the character's body sphere and acts
 * on the first one carrying ColliderData. A hazard broadcasts the character's death at its model
 * position unless the character is immortal, and a collectable is collected by the character.
 */
using UnityEngine;
using valdetix;

using Oblanix.Playground.Cubes;

namespace Oblanix.Entities.Characters
{
	public class BodyCollisionHandler : MonoBehaviourExtend
	{
		[SerializeField]
		private Character _character;

		private void OnTriggerEnter(Collider other)
		{
            var colls = Physics.OverlapSphere(_character.BodyCollider.gameObject.transform.position, _character.BodyCollider.radius);
            ColliderData colliderData = null;
            
            for(int i=0; i<colls.Length; i++)
            {
                colliderData = colls[i].gameObject.GetComponent<ColliderData>();
                if(colliderData == null)
                    continue;
                    
                // Every branch returns, so only the first ColliderData is handled, and an immortal
                // character also skips any later collectables in the same overlap.
                if(!colliderData.Collectable)
                {
                    if(_character.IsImmortal)
                        return;
                        
                    var characterPosition = _character.CharacterModelObj.transform.position;
                    MessengerGlobal<ColliderData, Vector3>.Broadcast("CHARACTER_KILLER_BY_KILLER_OBJECT", colliderData, characterPosition);
                    return;
                }
                if(colliderData.Collectable)
                {
                    var collectable = colliderData.Cube as Collectable;
                    collectable.Collect(_character);
                    return;
                }
            }
		}
	}
}
