/*
 * Serializable pair of a store product id and its Unity IAP product type.
 */
using System;
using UnityEngine.Purchasing;

[Serializable]
public class SingleIap
{
    public string productId;
    public ProductType productType;
}
