// Stand-in for the maker's AlpolInterface library: the shop contracts that generatePromotionListJSON fills and serializes.
using System;
using System.Collections.Generic;

namespace AlpolInterface.Enums
{
    public enum PromotionType
    {
        PercentOrderValue,
        PercentItemValue,
        FixedItemValue
    }
}

namespace AlpolInterface.Article
{
    public interface IArticleIdentification
    {
        int ArticleId { get; set; }
        string ArticleCode { get; set; }
        string ArticleName { get; set; }
        string ArticleEan { get; set; }
    }
}

namespace AlpolInterface.Article.Implementation
{
    public class ArticleIdentification : IArticleIdentification
    {
        public int ArticleId { get; set; }
        public string ArticleCode { get; set; }
        public string ArticleName { get; set; }
        public string ArticleEan { get; set; }
    }
}

namespace AlpolInterface.Promotions
{
    public class Promotions
    {
        public List<IPromotion> PromotionList { get; set; }
    }

    public interface IPromotion
    {
    }

    public class Promotion : IPromotion
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime? DateStart { get; set; }
        public DateTime? DateEnd { get; set; }
        public Enums.PromotionType? PromotionType { get; set; }
        public int Priority { get; set; }
        public bool Active { get; set; }
        public int ForeignId { get; set; }
        public List<IPromotionCustomer> PromotionCustomers { get; set; }
        public List<IPromotionArticle> PromotionArticles { get; set; }
    }

    public interface IPromotionCustomer
    {
        int CustomerGroupId { get; set; }
        string CustomerCode { get; set; }
        int ForeignId { get; set; }
    }

    public class PromotionCustomer : IPromotionCustomer
    {
        public int CustomerGroupId { get; set; }
        public string CustomerCode { get; set; }
        public int ForeignId { get; set; }
    }

    public interface IPromotionArticle
    {
        Article.IArticleIdentification Article { get; set; }
        int CategoryId { get; set; }
        decimal Value { get; set; }
        string Currency { get; set; }
        bool NetGrossFlag { get; set; }
        int ForeignId { get; set; }
        int Type { get; set; }
    }

    public class PromotionArticle : IPromotionArticle
    {
        public Article.IArticleIdentification Article { get; set; }
        public int CategoryId { get; set; }
        public decimal Value { get; set; }
        public string Currency { get; set; }
        public bool NetGrossFlag { get; set; }
        public int ForeignId { get; set; }
        public int Type { get; set; }
    }
}
