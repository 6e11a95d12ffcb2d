using UnityEngine;


/// <summary>
/// Este script marca TODOS objetos filhos deste objeto para nao serem destruidos.
/// </summary>
public class DontDestroy : MonoBehaviour
{
    void Awake()
    {
        // Passing the component keeps its whole GameObject, children included, across scene loads;
        // this works only for a root object.
        DontDestroyOnLoad(this);
    }
}
