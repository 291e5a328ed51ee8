/*
 * Content library asset holding the serialized product descriptions, exposed as a read-write list.
 */
using System.Collections.Generic;
using Fox.Helpers;
using UnityEngine;

namespace Valdaro.Services
{
  public class ProductLibrary : ContentLibrary
  {
    [SerializeField]
    private List<ProductInfo> _products;

    public List<ProductInfo> Products
    {
      get { return _products; }
      set { _products = value; }
    }
  }
}
