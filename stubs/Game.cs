// The game (plain stand-in): the classes and members the plug-in reads or patches. Each patched method
// does the plainest thing the game does that a caller can see.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Game : MonoBehaviour
{
    public void Start()
    {
    }

    public void OnDestroy()
    {
    }
}

public class MessageHud
{
    public enum MessageType
    {
        Center
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        public enum ItemType
        {
            Material,
            Consumable
        }

        public class SharedData
        {
            public string m_name;
            public ItemType m_itemType;
        }
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> _items = [];

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return _items;
    }

    public void AddItem(ItemDrop.ItemData item)
    {
        _items.Add(item);
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        return _items.Remove(item);
    }
}

public class Humanoid : MonoBehaviour
{
    public Inventory m_inventory = new Inventory();
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public bool CanConsumeItem(ItemDrop.ItemData item)
    {
        // Always true here; the game refuses, for example, a food the player is already full of.
        return true;
    }

    public bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item)
    {
        return inventory.RemoveItem(item);
    }

    public void GetAvailableRecipes(ref List<Recipe> available)
    {
        available.AddRange(ObjectDB.instance.m_recipes);
    }

    public bool TryPlacePiece(Piece piece)
    {
        return true;
    }

    public void Message(MessageHud.MessageType type, string msg)
    {
        Console.WriteLine(msg);
    }
}

public class Recipe : UnityEngine.Object
{
    public ItemDrop m_item;
    public Piece.Requirement[] m_resources = [];
}

public struct RecipeDataPair
{
    public Recipe Recipe;
}

public class InventoryGui : MonoBehaviour
{
    public RecipeDataPair m_selectedRecipe;

    public void OnCraftPressed()
    {
        if (m_selectedRecipe.Recipe != null)
            Player.m_localPlayer.m_inventory.AddItem(m_selectedRecipe.Recipe.m_item.m_itemData);
    }
}

public class Piece : MonoBehaviour
{
    public string m_name;
    public int m_category;
    public Requirement[] m_resources = [];

    public class Requirement
    {
        public ItemDrop m_resItem;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = [];
    public List<List<Piece>> m_availablePiecesByCategory = [];

    public void UpdateAvailable()
    {
        m_availablePiecesByCategory.Clear();
        foreach (GameObject prefab in m_pieces)
        {
            prefab.TryGetComponent(out Piece piece);
            while (m_availablePiecesByCategory.Count <= piece.m_category)
                m_availablePiecesByCategory.Add([]);
            m_availablePiecesByCategory[piece.m_category].Add(piece);
        }
    }
}

public class CookingStation : MonoBehaviour
{
    public ItemDrop m_fuelItem;
    public List<ItemConversion> m_conversion = [];

    public bool OnUseItem(Humanoid user, ItemDrop.ItemData item)
    {
        return true;
    }

    public bool OnAddFuelSwitch(Humanoid user)
    {
        return true;
    }

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }
}

public class Fermenter : MonoBehaviour
{
    public List<ItemConversion> m_conversion = [];

    public bool AddItem(Humanoid user, ItemDrop.ItemData item)
    {
        return true;
    }

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }
}

public class Smelter : MonoBehaviour
{
    public ItemDrop m_fuelItem;
    public List<ItemConversion> m_conversion = [];

    public bool IsItemAllowed(string itemName)
    {
        return m_conversion.Exists(conversion => conversion.m_from.gameObject.name == itemName);
    }

    // With nothing in hand, the smelter takes the first ore from the user's inventory that it accepts.
    public bool OnAddOre(Humanoid user, ItemDrop.ItemData item)
    {
        item ??= FindCookableItem(user.m_inventory);
        if (item == null)
            return false;
        user.m_inventory.RemoveItem(item);
        return true;
    }

    public ItemDrop.ItemData FindCookableItem(Inventory inventory)
    {
        return inventory.GetAllItems().Find(item => IsItemAllowed(item.m_dropPrefab.name));
    }

    public bool OnAddFuel(Humanoid user)
    {
        return true;
    }

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<Recipe> m_recipes = [];

    private void Awake()
    {
        instance = this;
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public Dictionary<string, GameObject> m_namedPrefabs = [];

    private void Awake()
    {
        instance = this;
    }
}
