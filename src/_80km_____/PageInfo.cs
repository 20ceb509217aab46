using System.Web.Caching;
namespace _80km数据库备份
{
  /// <summary>
  /// One backup entry, deserialized from the JSON dictionary in server.ini.
  /// </summary>
  public  class PageInfo
    {
      public string Title { get; set; }
      public string Description { set; get;}
      public int Length { set; get; }
    }
}
