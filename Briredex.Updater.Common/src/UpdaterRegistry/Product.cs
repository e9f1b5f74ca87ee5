/*
 * Registry row for a product, keyed by an auto-increment Id and a unique ProductId string. Its
 * channels load lazily from the owning registry, and a product can be deleted only while it has no
 * channels. The validator expects "DataStore" and "ActionType" in the root context data.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;

namespace Briredex.Updater.Common.UpdaterRegistry
{
    public class Product : DataModelItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Unique]
        public string ProductId { get; set; }

        public string ProductName { get; set; }

        private IEnumerable<ProductChannel> _productChannels = null;

        [JsonIgnore]
        public IEnumerable<ProductChannel> ProductChannels
        {
            get
            {
                // A non-null result is cached for the object's lifetime, so channels added later
                // are not seen. Without an owner this returns null and tries again on the next
                // access.
                if (_productChannels == null)
                {
                    // Queries by the integer Id, not by the ProductId string.
                    _productChannels = _dbModel?.GetChannelsForProduct(this.Id);
                }
                return _productChannels;
            }
        }

        public class ProductValidator : AbstractValidator<Product>
        {
            public ProductValidator()
            {
                RuleFor(p => p.ProductId)
                    .Must((Product product, string productid, ValidationContext<Product> context) =>
                    {
                        return !((ITDUpdaterRegistry)context.RootContextData["DataStore"]).Products.Any(prod => prod.ProductId == productid);
                    })
                    .When((p, context) =>
                    {
                        var existingProduct = ((ITDUpdaterRegistry)context.RootContextData["DataStore"]).GetProduct(p.Id);
                        // On update, the check runs when the ProductId differs from the stored
                        // row's. If no row has this Id, the stored value is null, so a non-null
                        // ProductId still triggers the check.
                        return (context.RootContextData["ActionType"].Equals("Insert") || (p.ProductId != existingProduct?.ProductId));
                    })
                    .WithMessage(ProductChannel => $"A Product with the Id '{ProductChannel.ProductId}' is already present in the data store.");
            }
        }
         
        internal override bool CanDelete()
        {
            // An unowned product gives null channels and so counts as deletable.
            return (ProductChannels == null || !ProductChannels.Any());
        }     
    }
}
