using Com.Dalvedex.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// AI菜品识别工具
    /// </summary>
    public class AIDishPredictTool
    {
        /// <summary>
        /// API接口请求地址
        /// </summary>
        private static readonly string requestUrl = "https://backend.packerai.com:8080/api/";

        private string token;

        public AIDishPredictTool()
        {
            token = PushiTokenManager.GetToken();
        }

        //获取图片base64的数据部分
        private string GetImageBase64(string strContent)
        {
            string[] str = strContent.Split(new char[] { ':', ';', ',' });
            return str[str.Length - 1];
        }

        /// <summary>
        /// 将Base64格式的图片转换为图片并保存到本地
        /// </summary>
        private bool VaryQualityLevel(string base64Data, string newpath)
        {
            try
            {
                using (var bitmap = new Bitmap(new System.IO.MemoryStream(Convert.FromBase64String(GetImageBase64(base64Data)))))
                {
                    ImageCodecInfo jgpEncoder = GetEncoder(ImageFormat.Jpeg);
                    System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;
                    EncoderParameters myEncoderParameters = new EncoderParameters(1);
                    EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, 100L);
                    myEncoderParameters.Param[0] = myEncoderParameter;
                    bitmap.Save(newpath, jgpEncoder, myEncoderParameters);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// 上传本地图片到云端并返回图片键
        /// </summary>
        /// <param name="b64Image">Base64格式的图片</param>
        /// <returns>返回云端的图片键</returns>
        public string upload(string b64Image)
        {
            string url = requestUrl + "picture" + System.IO.Path.DirectorySeparatorChar + "upload";

            string cachePath = System.IO.Path.Combine(Settings.ApplicationRootPath, "cache" + System.IO.Path.DirectorySeparatorChar + "aiImage" + System.IO.Path.DirectorySeparatorChar);
            if (!System.IO.Directory.Exists(cachePath))
            {
                System.IO.Directory.CreateDirectory(cachePath);
            }
            string storadePath = System.IO.Path.Combine(cachePath, Guid.NewGuid().ToString() + ".JPEG");
            using (var memoryStream = new System.IO.MemoryStream(Convert.FromBase64String(GetImageBase64(b64Image))))
            {
                Image.FromStream(memoryStream).Save(storadePath, ImageFormat.Jpeg);
            }
            string jsonImageKey = HttpHelper.HttpUploadFile(url, token, storadePath);
            return JsonConvert.DeserializeObject<List<string>>(jsonImageKey)[0];
        }

        /// <summary>
        /// 上传本地图片到云端并返回图片键
        /// </summary>
        /// <param name="b64Images">Base64格式的图片</param>
        /// <returns>返回云端的图片键</returns>
        public List<string> uploadPermanent(string[] b64Images)
        {
            string url = requestUrl + "picture" + System.IO.Path.DirectorySeparatorChar + "uploadPermanent";

            string cachePath = System.IO.Path.Combine(Settings.ApplicationRootPath, "cache" + System.IO.Path.DirectorySeparatorChar + "aiImage" + System.IO.Path.DirectorySeparatorChar);
            if (!System.IO.Directory.Exists(cachePath))
            {
                System.IO.Directory.CreateDirectory(cachePath);
            }
            List<string> storadePaths = new List<string>();

            foreach (var item in b64Images)
            {
                string storadePath = System.IO.Path.Combine(cachePath, Guid.NewGuid().ToString() + ".JPEG");
                if (VaryQualityLevel(item, storadePath))
                {
                    storadePaths.Add(storadePath);
                }
            }
            string jsonImageKey = HttpHelper.HttpUploadFile(url, token, storadePaths.ToArray());
            return JsonConvert.DeserializeObject<List<string>>(jsonImageKey);
        }

        /// <summary>
        /// 上传云端后的图片识别菜品
        /// </summary>
        /// <param name="imgKey">图片在云端服务器的键名</param>
        /// <returns>菜品</returns>
        public string predictFood(string imgKey)
        {
            string postUrl = requestUrl + "authFood/predictFood";
            string param = JsonConvert.SerializeObject(new
            {
                imageKey = imgKey,
                frequency = 1
            });
            string result = HttpHelper.PostHttp(postUrl, param, token, "application/json");

            //Json反序列化菜品类
            if (string.IsNullOrEmpty(result))
            {
                return JsonConvert.SerializeObject(new ResponsedResult() { Result = false, ErrorInfo = "没有识别出菜品" });
            }
            predictFoodResult pfr = null;
            try
            {
                pfr = JsonConvert.DeserializeObject<predictFoodResult>(result);
            }
            catch
            {
                return JsonConvert.SerializeObject(new ResponsedResult() { Result = false, ErrorInfo = "没有识别出菜品" });
            }
            List<string> foodIds = new List<string>();
            foreach (var item in pfr.predictResults)
            {
                if (item.predictions.FirstOrDefault() != null)
                {
                    item.UID = item.predictions.First().foodId;
                    item.score = item.predictions.First().score * 100;
                    foodIds.Add(item.UID);
                }
            }
            string strFoodids = string.Join("','", foodIds.Select(f => f == null ? f : f.Replace("'", "''")));
            //查询菜品
            DataTable dt = DataManager.Instance.ExecuteQueryReturnTable(@"select b.UID,b.DishCode,b.DishName,b.SalePrice from BaseDish b
inner join BaseDishType c
on b.TypeID = c.UID 
where b.StoreID=" + UserManager.CurrentStoreID + @" and b.IsEnable=1 and c.IsEnable=1 and b.DishCode <> '' and b.UID in ('" + strFoodids + "')");

            foreach (var item in pfr.predictResults)
            {
                var dish = JsonConvert.DeserializeObject<List<dishModel>>(DataManager.Instance.DateTableToJson(dt)).Where(r => r.UID == item.UID).FirstOrDefault();
                if (dish != null)
                {
                    item.dishName = dish.DishName;
                    item.salePrice = Convert.ToDecimal(dish.SalePrice);
                }
            }
            pfr.predictResults.RemoveAll(r => string.IsNullOrEmpty(r.dishName));
            pfr.predictResults = pfr.predictResults.OrderBy(r => r.dishName).ToList();
            return JsonConvert.SerializeObject(new ResponsedResult() { Result = true, Value = pfr });
        }

        /// <summary>
        /// 上传云端后的图片识别菜品数量
        /// </summary>
        /// <param name="imgKey">图片在云端服务器的键名</param>
        /// <returns>菜品数量</returns>
        public string detectFoodItem(string imgKey)
        {
            string postUrl = requestUrl + "authFood/detectFoodItem";
            string param = JsonConvert.SerializeObject(new
            {
                imageKey = imgKey
            });
            string result = HttpHelper.PostHttp(postUrl, param, token, "application/json");
            detectionsResult dtr = JsonConvert.DeserializeObject<detectionsResult>(result);
            return JsonConvert.SerializeObject(dtr.detections);
        }

        /// <summary>
        /// 获取所有的菜品
        /// </summary>
        /// <returns>成功返回所有菜品，失败返回null</returns>
        public List<FoodItemModel> listAllClasses()
        {
            string postUrl = requestUrl + "authFood/listAllClasses";
            try
            {
                string result = HttpHelper.GetHttp(postUrl, null, token, "application/json");
                if (string.IsNullOrEmpty(result))
                {
                    return null;
                }
                ListAllResult all = JsonConvert.DeserializeObject<ListAllResult>(result);
                return all == null ? null : all.foodItems;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 增加菜品
        /// </summary>
        /// <param name="key">菜品数字键</param>
        /// <param name="imgKeys">上传的菜品特征图片(选取菜品多角度图片，包括菜品内包装底部的底色)</param>
        public string addFoodItem(string key, List<string> imgKeys)
        {
            try
            {
                string url = requestUrl + "authFood/addFoodItem";
                var param = JsonConvert.SerializeObject(new
                {
                    key = key,
                    imgKeys = imgKeys
                });
                string result = HttpHelper.PostHttp(url, param, token, "application/json");
                dynamic obj = JsonConvert.DeserializeObject(result);
                if (obj.strFeature == "OK")
                {
                    return JsonConvert.SerializeObject(new ResponsedResult() { Result = true });
                }
                else
                {
                    return JsonConvert.SerializeObject(new ResponsedResult() { Result = false });
                }
            }
            catch
            {
                return JsonConvert.SerializeObject(new ResponsedResult() { Result = false });
            }
        }

        /// <summary>
        /// 删除菜品
        /// </summary>
        public string deleteFoodItem(string key)
        {
            try
            {
                string url = requestUrl + "authFood/deleteFoodItem";
                var param = JsonConvert.SerializeObject(new
                {
                    key = key
                });
                string result = HttpHelper.DeleteHttp(url, param, token, "application/json");
                dynamic obj = JsonConvert.DeserializeObject(result);
                if (obj == null)
                {
                    return JsonConvert.SerializeObject(new ResponsedResult() { Result = false, ErrorInfo = "该菜品没有菜品特征" });
                }
                return JsonConvert.SerializeObject(new ResponsedResult() { Result = true });
            }
            catch (Exception)
            {
                return JsonConvert.SerializeObject(new ResponsedResult() { Result = false });
            }
        }


        #region 业务模型
        public class predictFoodResult
        {
            public List<predictFoodResultModel> predictResults { get; set; }
        }
        public class predictFoodResultModel
        {
            public int x { get; set; }
            public int y { get; set; }
            public int width { get; set; }
            public int height { get; set; }
            public List<predictFoodResult_Predictions> predictions { get; set; }
            public string UID { get; set; }
            public string dishName { get; set; }
            public decimal salePrice { get; set; }
            public decimal score { get; set; }
        }
        public class predictFoodResult_Predictions
        {
            public string foodId { get; set; }
            public decimal score { get; set; }
        }
        public class dishModel
        {
            public string UID { get; set; }
            public string DishCode { get; set; }
            public string DishName { get; set; }
            public decimal SalePrice { get; set; }
        }
        public class detectionsResult
        {
            public List<detectionsResultModel> detections { get; set; }
        }
        public class detectionsResultModel
        {
            public int x { get; set; }
            public int y { get; set; }
            public int width { get; set; }
            public int height { get; set; }
        }
        #endregion
    }
}
