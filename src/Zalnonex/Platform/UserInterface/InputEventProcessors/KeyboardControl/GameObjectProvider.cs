/*
 * Holds a growing list of game objects; Add appends any item, duplicates included, and returns the
 * same reference so it can be used inline.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
    public class GameObjectProvider : MonoBehaviour, IGameObjectProvider
    {
        private List<GameObject> _gameObjects = new List<GameObject>();

        public List<GameObject> gameObjects { get { return _gameObjects; } }

        public GameObject Add(GameObject item)
        {
            _gameObjects.Add(item);
            return item;
        }
    }
}
