// Product.productType: the index of AddProduct's product type dropdown.
public enum ProductType
{
    Normal = 0,
    Production = 1
}
