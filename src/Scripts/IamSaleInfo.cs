// The in-app-message sale from the Swrve resource IAM_SALEBTN_TRIGGER: its trigger, SKU, purchase limit and end.
using System;

public class IamSaleInfo
{
    public string triggerName;
    public int maxPurchases;
    public string saleSku;
    public string saleId;
    public DateTimeOffset endDate;
}
