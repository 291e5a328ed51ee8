/*
 * Inspector-serialized description of one purchasable product: name, store id, Unity IAP product
 * type, small and large icons and description text. Each value is exposed through a read-write
 * property over its serialized field.
 */
using System;
using Fox;
using Valdaro.Core;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Valdaro.Services
{
  [Serializable]
  public class ProductInfo
  {
    [SerializeField] private string _name;
    [SerializeField] private string _id;
    /// <summary>
    /// Unity IAP kind, such as consumable, non-consumable or subscription.
    /// </summary>
    [SerializeField] private ProductType _type;

    [SerializeField] private Sprite _smallIcon;
    [SerializeField] private Sprite _largeIcon;
    [SerializeField] private string _description;

    public Sprite SmallIcon
    {
      get { return _smallIcon; }
      set { _smallIcon = value; }
    }

    public Sprite LargeIcon
    {
      get { return _largeIcon; }
      set { _largeIcon = value; }
    }

    public string Id
    {
      get { return _id; }
      set { _id = value; }
    }

    public ProductType Type
    {
      get { return _type; }
      set { _type = value; }
    }

    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    public string Description
    {
      get { return _description; }
      set { _description = value; }
    }
  }
}
