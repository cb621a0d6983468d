/*
 * Connects the application's dish recognition and dish-library management to an HTTP service whose
 * base address comes from the "chelmeyurl" local setting. Every remote call goes through PostHttp,
 * which sends a JSON body and returns the raw reply text, or an empty string on failure. Callers
 * then parse that text and usually treat a state field of zero as success. Public methods answer
 * with a ResponsedResult serialized to JSON, so most failures come back as Result false rather
 * than as exceptions. TestFood and GetDishByTypeWithFeature join the remote data with the BaseDish
 * tables through DataManager, and the nested classes at the end describe the reply shapes that the
 * typed deserializations read.
 */
using Com.Dalvedex.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// Implements IAiInterface and holds no instance state, so each call builds its URL and request
    /// again from the setting.
    /// </summary>
    public class ChelmeyTool : IAiInterface
    {
        /// <summary>
        /// Sent as library_id on the dish and library calls and as recognition_mode on the
        /// recognition and cut calls.
        /// </summary>
        public const int library_id = 2;

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. it's
        /// becomes it''s. A null value passes through as null. Every string that is spliced into
        /// the queries below goes through this.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Posts postData as UTF-8 JSON to url and returns the reply body. The result stays empty
        /// when the status isn't 200. It also stays empty when anything throws, such as a timeout
        /// or the WebException that GetResponse raises for error statuses, because the catch
        /// swallows it. Callers therefore get an empty string for every kind of failure.
        /// </summary>
        public static string PostHttp(string url, string postData)
        {
            string result = string.Empty;
            try
            {
                // A null postData throws here, and that also yields the empty result.
                byte[] bytes = Encoding.UTF8.GetBytes(postData);

                //构建请求对象
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(new Uri(url));

                //请求方式
                req.Method = "POST";
                // Sends the request as HTTP/1.0. ContentLength is set from the encoded byte count
                // that is written below.
                req.ProtocolVersion = HttpVersion.Version10;
                //提交的数据类型
                req.ContentType = "application/json";
                //请求过时时间
                req.Timeout = 20000;
                //提交的数据长度
                req.ContentLength = bytes.Length;

                //获取流
                using (Stream reqstream = req.GetRequestStream())
                {
                    //写数据
                    reqstream.Write(bytes, 0, bytes.Length);
                    //关闭流
                    reqstream.Close();
                }

                //获取WebResponse对象----提交数据
                using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
                {
                    //如果没有失败就返回数据
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        //读数据--
                        using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        {
                            result = reader.ReadToEnd().ToString();
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
            return result;
        }
        /// <summary>
        /// This service needs no setup, so the method returns an empty string.
        /// </summary>
        public string InitAi()
        {
            return "";
        }
        /// <summary>
        /// Creates the remote library and then switches on the service's multi-thread option;
        /// success needs both calls to report state 0. An empty reply deserializes to null, so
        /// reading state throws, and the outer catch logs that and returns Result false.
        /// </summary>
        public string CreateLibrary()
        {
            try
            {
                // A slash is appended to the setting, so the endpoint paths below are written
                // without a leading one.
                var chelmeyurl = Settings.GetLocalSetting<string>("chelmeyurl", "") + "/";
                var url = $"{chelmeyurl}library/create";
                var postdata = new { library_id = 2 };
                string postDataStr = JsonConvert.SerializeObject(postdata);
                var createLibraryres = PostHttp(url, postDataStr);
                dynamic obj = JsonConvert.DeserializeObject(createLibraryres);
                // The system option is set only after the library was created successfully.
                if ((int)obj.state == 0)
                {
                    var setsystemUrl = $"{chelmeyurl}system_options/set";
                    //开启多线程并发识别
                    var seetSystemData = new { multi_thread_status = 1 };
                    postDataStr = JsonConvert.SerializeObject(seetSystemData);
                    // The same variables are reused for the second reply, so the failure log below
                    // shows the system_options reply.
                    createLibraryres = PostHttp(setsystemUrl, postDataStr);
                    obj = JsonConvert.DeserializeObject(createLibraryres);
                    if ((int)obj.state == 0)
                    {
                        Log.WriteLog($"createLibrary:\r\n 成功");
                        return JsonConvert.SerializeObject(new ResponsedResult() { Result = true });
                    }
                    else
                    {
                        Log.WriteLog($"createLibrary:system_options/set失败\r\n resJSON={createLibraryres}");
                        return JsonConvert.SerializeObject(new ResponsedResult() { Result = false });
                    }

                }
                else
                {
                    Log.WriteLog($"createLibrary:library/create失败\r\n resJSON={createLibraryres}");
                    return JsonConvert.SerializeObject(new ResponsedResult() { Result = false });
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a reply without a state field, is logged with its
                // message only.
                Log.WriteLog($"createLibrary:\r\n ex={ex.Message}");
                return JsonConvert.SerializeObject(new ResponsedResult() { Result = false });
            }
        }
        /// <summary>
        /// AI质检自动控制：type 1 检查识别服务是否可用，其它类型本识别服务不支持
        /// </summary>
        public string AiAutoControl(int type)
        {
            // Type 1 runs the health check; any other value fails and echoes the type in
            // ErrorInfo.
            if (type == 1)
            {
                return checkService();
            }
            return JsonConvert.SerializeObject(new ResponsedResult() { Result = false, ErrorInfo = "不支持的控制类型：" + type });
        }
        /// <summary>
        /// Posts an empty body to registration/query and reports Result true only when the reply
        /// parses and has state 0. An unreachable service gives an empty reply, which parses to
        /// null; the read of state then throws and the catch returns false.
        /// </summary>
        public string checkService()
        {
            try
            {
                var url = Settings.GetLocalSetting<string>("chelmeyurl", "") + "/" + "registration/query";
                var reslutJson = PostHttp(url, "");
                dynamic obj = JsonConvert.DeserializeObject(reslutJson);
                if ((int)obj.state == 0)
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
        /// Sends imgKey to the recognition endpoint and turns each detected dish into one result,
        /// made of its location box and the first entry of its match list. No names are looked up
        /// here, so dishName stays empty and only UID, score and box are filled.
        /// </summary>
        public string PredictFood(string imgKey)
        {
            var url = (Settings.GetLocalSetting<string>("chelmeyurl", "") + "/") + "recognition/image/base64_base64";
            var postdata = new { image = imgKey, recognition_mode = library_id };
            string postDataStr = JsonConvert.SerializeObject(postdata);
            var resultJSON = PostHttp(url, postDataStr);
            // The empty string from PostHttp stands for any transport failure and is reported the
            // same way as finding no dish.
            if (string.IsNullOrEmpty(resultJSON))
            {
                return JsonConvert.SerializeObject(new ResponsedResult() { Result = false, ErrorInfo = "没有识别出菜品" });
            }
            PredictFoodResult result = new PredictFoodResult();
            try
            {
                // Newtonsoft ignores reply fields that the model doesn't declare.
                var responseModel = JsonConvert.DeserializeObject<ResponseModel>(resultJSON);
                List<PredictFoodResultModel> list = new List<PredictFoodResultModel>();
                // A reply without a result object throws here and is caught below, giving the same
                // no-dish failure.
                if (responseModel.result.dish_information_array != null)
                {
                    foreach (var item in responseModel.result.dish_information_array)
                    {
                        // First throws on an empty match list; the catch then discards every dish
                        // already collected.
                        match_information first = item.match_information_array.First();
                        PredictFoodResultModel predictFoodResultModel = new PredictFoodResultModel();
                        predictFoodResultModel.UID = first.dish_id;
                        predictFoodResultModel.dishName = "";
                        // Similarity becomes a percentage with four decimals, e.g. 0.923456789
                        // becomes 92.3456789 and rounds to 92.3457.
                        predictFoodResultModel.score = Decimal.Round(first.similarity * 100, 4);
                        // left and top become x and y; width and height pass through unchanged.
                        predictFoodResultModel.x = item.location.left;
                        predictFoodResultModel.y = item.location.top;
                        predictFoodResultModel.width = item.location.width;
                        predictFoodResultModel.height = item.location.height;
                        list.Add(predictFoodResultModel);
                    }
                    result.predictResults = list;
                }
                else
                {
                    return JsonConvert.SerializeObject(new ResponsedResult() { Result = false, ErrorInfo = "没有识别出菜品" });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog($"predictFood，\r\n异常：" + ex.Message);
                return JsonConvert.SerializeObject(new ResponsedResult() { Result = false, ErrorInfo = "没有识别出菜品" });
            }

            // Reached only when the dish array existed, so an empty array still gives Result true
            // with an empty list.
            return JsonConvert.SerializeObject(new ResponsedResult() { Result = true, Value = result });
        }
        /// <summary>
        /// Makes the same recognition call as PredictFood, but enriches each detected dish from
        /// BaseDish. Its name and price come from the first match. Up to five matches are listed as
        /// similar dishes, each with its own name, price and score. Scores here keep two decimals,
        /// so 0.923456789 becomes 92.35.
        /// </summary>
        public string TestFood(string imgKey)
        {
            var url = (Settings.GetLocalSetting<string>("chelmeyurl", "") + "/") + "recognition/image/base64_base64";
            var postdata = new { image = imgKey, recognition_mode = library_id };
            string postDataStr = JsonConvert.SerializeObject(postdata);
            var resultJSON = PostHttp(url, postDataStr);
            if (string.IsNullOrEmpty(resultJSON))
            {
                return JsonConvert.SerializeObject(new ResponsedResult() { Result = false, ErrorInfo = "没有识别出菜品" });
            }
            PredictFoodResult result = new PredictFoodResult();
            try
            {
                var responseModel = JsonConvert.DeserializeObject<ResponseModel>(resultJSON);
                List<PredictFoodResultModel> predictResults = new List<PredictFoodResultModel>();
                if (responseModel.result.dish_information_array != null)
                {
                    foreach (var detectedDish in responseModel.result.dish_information_array)
                    {
                        match_information first = detectedDish.match_information_array.First();
                        PredictFoodResultModel predictFoodResultModel = new PredictFoodResultModel();
                        predictFoodResultModel.UID = first.dish_id;
                        predictFoodResultModel.dishName = "";
                        predictFoodResultModel.score = Decimal.Round(first.similarity * 100, 2);
                        predictFoodResultModel.x = detectedDish.location.left;
                        predictFoodResultModel.y = detectedDish.location.top;
                        predictFoodResultModel.width = detectedDish.location.width;
                        predictFoodResultModel.height = detectedDish.location.height;
                        // Looks up the first match's dish_id. A detected dish whose id has no
                        // BaseDish row is left out of the results.
                        var bestDishTable = DataManager.Instance.ExecuteQueryReturnTable(@$"
select DishName,SalePrice from BaseDish  
where UID='" + EscapeSql(first.dish_id) + "'");
                        if (bestDishTable.Rows.Count > 0)
                        {
                            predictFoodResultModel.dishName = bestDishTable.Rows[0][0].ToString();
                            // Convert.ToDecimal throws on a DBNull price, and the catch reports
                            // that as no dish found.
                            predictFoodResultModel.salePrice = Convert.ToDecimal(bestDishTable.Rows[0][1]);
                            // Take returns fewer than five entries when the list is shorter.
                            var match_informationlist = detectedDish.match_information_array.Take(5).ToList();  //取前五个
                            // Builds the inside of an IN list: ids A, B and C give A','B','C,
                            // which the quotes in the query wrap into ('A','B','C').
                            var id_str = String.Join("','", match_informationlist.Select(r => EscapeSql(r.dish_id)));
                            List<SimilarDish> similarDishes = new List<SimilarDish>();
                            // The column aliases match the SimilarDish members that the loop below
                            // reads back.
                            var candidateDishes = DataManager.Instance.ExecuteQuery<SimilarDish>(@$"
select UID dishid,DishName dishName,SalePrice salePrice from BaseDish  
where UID in ('{id_str}')", null);
                            // Walks the matches rather than the query rows, so similarDishes keeps
                            // the service's match order and skips ids missing from BaseDish. The
                            // first match appears here as well whenever its row was found above.
                            foreach (var similarItem in match_informationlist)
                            {
                                SimilarDish similardish = candidateDishes.FirstOrDefault(r => r.dishid == similarItem.dish_id);
                                if (similardish != null)
                                {
                                    // Writes the database name back onto the match object itself.
                                    similarItem.dish_name = similardish.dishName;
                                    SimilarDish scoredDish = new SimilarDish()
                                    {
                                        dishid = similarItem.dish_id,
                                        dishName = similardish.dishName,
                                        salePrice = similardish.salePrice,
                                        score = Decimal.Round(similarItem.similarity * 100, 2)
                                    };
                                    similarDishes.Add(scoredDish);
                                }
                            }

                            predictFoodResultModel.similarDishes = similarDishes;
                            predictResults.Add(predictFoodResultModel);
                        }
                    }
                    // Set even when no dish survived the lookups, so Result true can carry an
                    // empty list.
                    result.predictResults = predictResults;
                }
                else
                {
                    return JsonConvert.SerializeObject(new ResponsedResult() { Result = false, ErrorInfo = "没有识别出菜品" });
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog($"testFood，\r\n异常：" + ex.Message);
                return JsonConvert.SerializeObject(new ResponsedResult() { Result = false, ErrorInfo = "没有识别出菜品" });
            }

            return JsonConvert.SerializeObject(new ResponsedResult() { Result = true, Value = result });
        }
        /// <summary>
        /// Calls the image-cut endpoint and returns its result.location_array unchanged as Value,
        /// without checking state or mapping it to PredictFoodResultModel. A failure while parsing
        /// the reply or reading that path is logged together with the raw reply and reported as no
        /// dish found.
        /// </summary>
        public string DetectFoodItem(string imgKey)
        {
            var url = (Settings.GetLocalSetting<string>("chelmeyurl", "") + "/") + "dish_image/cut/base64_base64";
            var postdata = new { image = imgKey, recognition_mode = library_id };
            string postDataStr = JsonConvert.SerializeObject(postdata);
            var resultJSON = PostHttp(url, postDataStr);
            if (string.IsNullOrEmpty(resultJSON))
            {
                return JsonConvert.SerializeObject(new ResponsedResult() { Result = false, ErrorInfo = "没有识别出菜品" });
            }
            PredictFoodResult result = new PredictFoodResult();
            dynamic responseModel = null;
            dynamic locationArray = null;
            try
            {
                responseModel = JsonConvert.DeserializeObject(resultJSON);
                locationArray = responseModel.result.location_array;
            }
            catch(Exception ex)
            {
                Log.WriteLog($"detectFoodItem，\r\n结果：{resultJSON}\r\n异常：" + ex.Message);
                return JsonConvert.SerializeObject(new ResponsedResult() { Result = false, ErrorInfo = "没有识别出菜品" });
            }
            
            return JsonConvert.SerializeObject(new ResponsedResult() { Result = true, Value = locationArray });


        }
        #region 菜品管理
        /// <summary>
        /// Registers key as a dish in the library through dish/update. A non-zero state, an empty
        /// reply or any exception gives false.
        /// </summary>
        private bool AddFood(string key)
        {
            try
            {
                var url = (Settings.GetLocalSetting<string>("chelmeyurl", "") + "/") + "dish/update";
                var postdata = new { dish_id = key, library_id = library_id };
                string postDataStr = JsonConvert.SerializeObject(postdata);
                var resultJSON = PostHttp(url, postDataStr);
                dynamic obj = JsonConvert.DeserializeObject(resultJSON);
                if ((int)obj.state == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Sends the ids of every dish that currently has an image to
        /// arrangement_immediate/arrange, so the request covers all of them and not just the dish
        /// that changed. Any failure only yields false.
        /// </summary>
        private bool arrange()
        {
            try
            {
                var chelmeyurl = Settings.GetLocalSetting<string>("chelmeyurl", "") + "/";
                List<string> dishImageIds = listAllClasses();
                var url = $"{chelmeyurl}arrangement_immediate/arrange";
                var postdata = new { dish_ids = dishImageIds, library_id = library_id };
                string postDataStr = JsonConvert.SerializeObject(postdata);
                var resultJSON = PostHttp(url, postDataStr);
                dynamic obj = JsonConvert.DeserializeObject(resultJSON);
                if ((int)obj.state == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Adds a dish and its images. AddFood must succeed first. Each entry of the JSON string
        /// array b64Images is then posted to dish_image/add/base64, one at a time. A b64Images
        /// value that isn't such an array makes deserialization throw, which gives Result false.
        /// </summary>
        public string AddFoodItem(string key, string b64Images)
        {
            try
            {
                var chelmeyurl = Settings.GetLocalSetting<string>("chelmeyurl", "") + "/";
                if (!AddFood(key))
                {
                    return JsonConvert.SerializeObject(new ResponsedResult() { Result = false });
                }
                string[] pc = JsonConvert.DeserializeObject<string[]>(b64Images);
                dynamic obj = null;
                foreach (var b64Image in pc)
                {
                    var url = $"{chelmeyurl}dish_image/add/base64";
                    var postdata = new { dish_id = key, image = b64Image, library_id = library_id };
                    string postDataStr = JsonConvert.SerializeObject(postdata);
                    var resultJSON = PostHttp(url, postDataStr);
                    // obj is overwritten on each pass, so the check below looks only at the last
                    // upload's reply.
                    obj = JsonConvert.DeserializeObject(resultJSON);
                }


                // With an empty array obj stays null and this read throws, which the catch reports
                // as Result false.
                if ((int)obj.state == 0)
                {
                    // Runs only after the last upload reported state 0; its own return value
                    // doesn't change the reply.
                    arrange();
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
        /// Returns the image ids stored for dish key. There is no catch, so an empty reply or a
        /// missing result throws to the caller.
        /// </summary>
        private List<string> getdishimages(string key)
        {
            var url = (Settings.GetLocalSetting<string>("chelmeyurl", "") + "/") + "dish_image/query";
            var postdata = new { dish_id = key, library_id = library_id };
            string postDataStr = JsonConvert.SerializeObject(postdata);
            var resultJSON = PostHttp(url, postDataStr);
            var reslutModel = JsonConvert.DeserializeObject<DishImagesQueryResult>(resultJSON);
            List<string> images = new List<string>();
            foreach (var image_id in reslutModel.result.image_information_array)
            {
                images.Add(image_id.image_id);
            }
            return images;
        }
        /// <summary>
        /// Removes all images of dish key in one dish_image/delete call; the dish entry itself
        /// stays. A dish with no images counts as success without any delete call. Any throw,
        /// including one from getdishimages, gives Result false.
        /// </summary>
        public string DeleteFoodItem(string key)
        {
            try
            {
                var chelmeyurl = Settings.GetLocalSetting<string>("chelmeyurl", "") + "/";
                var images = getdishimages(key);
                if (images.Count > 0)
                {
                    var url = $"{chelmeyurl}dish_image/delete";
                    var postdata = new { dish_id = key, image_id_array = images, library_id = library_id };
                    string postDataStr = JsonConvert.SerializeObject(postdata);
                    var resultJSON = PostHttp(url, postDataStr);
                    dynamic obj = JsonConvert.DeserializeObject(resultJSON);
                    if ((int)obj.state == 0)
                    {
                        return JsonConvert.SerializeObject(new ResponsedResult() { Result = true });
                    }
                    else
                    {
                        return JsonConvert.SerializeObject(new ResponsedResult() { Result = false });
                    }
                }
          
                return JsonConvert.SerializeObject(new ResponsedResult() { Result = true });
            }
            catch
            {
                return JsonConvert.SerializeObject(new ResponsedResult() { Result = false });
            }
        }
        #endregion

        /// <summary>
        /// Lists the ids of dishes that own at least one image. It reads a single query of page 1
        /// with up to 1000 dishes. A null reply or a missing dish array gives an empty list, while
        /// a reply without a result object throws to the caller.
        /// </summary>
        private List<string> listAllClasses()
        {
            var url = (Settings.GetLocalSetting<string>("chelmeyurl", "") + "/") + "dish/query_all";

            var postdata = new { page_index = 1, page_size = 1000, library_id = library_id };
            string postDataStr = JsonConvert.SerializeObject(postdata);
            var resultJSON = PostHttp(url, postDataStr);
            var reslutModel = JsonConvert.DeserializeObject<QueryResult>(resultJSON);
            List<string> dishImageIds = new List<string>();
            if (reslutModel == null || reslutModel.result.dish_information_array == null)
            {
                return dishImageIds;
            }
            foreach (var item in reslutModel.result.dish_information_array)
            {
                // FirstOrDefault on an empty image list returns null, so that dish is skipped.
                if (item.image_information_array.FirstOrDefault() != null)
                {
                    dishImageIds.Add(item.dish_id);
                }
            }

            return dishImageIds;
        }
        /// <summary>
        /// Pages through the current store's enabled dishes and sets IsStudy to true for each dish
        /// that listAllClasses reports as having images. Returns the page's rows as JSON, then the
        /// separator $@, then the page count. Any failure, including a throw from listAllClasses or
        /// a zero PageSize, returns an empty string.
        /// </summary>
        public string GetDishByTypeWithFeature(string TypeCode, string Filter, int PageIndex, int PageSize)
        {

            try
            {
                List<string> dishImageIds = listAllClasses();
                string strWhere = "";
                // An empty string means no filter; each filter is appended as an extra and clause
                // after the store condition.
                if (TypeCode != "")
                {
                    strWhere = strWhere + " and c.TypeCode='" + EscapeSql(TypeCode) + "' ";
                }
                if (Filter != "")
                {
                    // A single Filter text is matched as a substring against code, name and quick
                    // code.
                    strWhere = strWhere + " and (b.DishCode like '%" + EscapeSql(Filter) + "%' or b.DishName like '%" + EscapeSql(Filter) + "%' or b.QuickCode1 like '%" + EscapeSql(Filter) + "%') ";
                }
                // Lists only dishes with a non-empty DishCode and no SpecsDishUID, sorted by name.
                // The query's IsStudy column starts at 0, and each paged row gets the computed
                // value below.
                DataTable temdt = DataManager.Instance.ExecuteQueryReturnTable(
@"
select b.UID DishID,b.DishCode,b.DishName,b.SalePrice,replace(b.UpdateTime,'T',' ') UpdateTime,c.TypeName,0 IsStudy
from BaseDish b 
inner join BaseDishType c
on b.TypeID = c.UID  
where b.StoreID=" + UserManager.CurrentStoreID + "" + strWhere + @" and b.IsEnable=1 and c.IsEnable=1 and b.DishCode <> '' and (b.SpecsDishUID is null or b.SpecsDishUID='')
order by b.DishName");
                if (temdt == null) { return ""; }
                //翻页的起始和结束索引
                int iStartIndex = (PageIndex - 1) * PageSize;
                // PageIndex counts from 1: PageIndex 2 with PageSize 10 covers indexes 10 to 19.
                int iEndIndex = PageIndex * PageSize;
                // Clone copies the columns but not the rows.
                DataTable Pagetem = temdt.Clone();
                //循环取指定的行
                bool IsStudy = false;
                for (int i = iStartIndex; i < iEndIndex; i++)
                {
                    // Stops early on the last, partial page.
                    if (i >= temdt.Rows.Count) { break; }


                    // Column 0 is the dish UID, compared against the ids that have images.
                    IsStudy = dishImageIds.Contains(temdt.Rows[i][0].ToString());
                    //添加数据
                    Pagetem.Rows.Add(new object[] {
                            temdt.Rows[i][0],
                            temdt.Rows[i][1],
                            temdt.Rows[i][2],
                            temdt.Rows[i][3],
                            temdt.Rows[i][4],
                            temdt.Rows[i][5],
                            IsStudy,
                    });
                }
                int rowNum = 0;
                int count = temdt.Rows.Count;  //计算总条数
                // Rounds the page count up: 23 rows with PageSize 10 give 23 % 10 = 3, so 2 + 1 =
                // 3 pages, and zero rows give 0 pages.
                if (count % PageSize == 0)
                {
                    rowNum = count / PageSize;
                }
                else
                {
                    rowNum = count / PageSize + 1;
                }

                return DataManager.Instance.DateTableToJson(Pagetem) + "$@" + rowNum;

            }
            catch
            {
                return "";
            }


        }
        /// <summary>
        /// Queries the images of dish key and returns their image_url list as Value when the reply
        /// has state 0. An empty reply deserializes to null and gives Result false.
        /// </summary>
        public string DishImageQuery(string key)
        {
            try
            {
                var url = (Settings.GetLocalSetting<string>("chelmeyurl", "") + "/") + "dish_image/query";
                var postdata = new { dish_id = key, library_id = library_id };
                string postDataStr = JsonConvert.SerializeObject(postdata);
                var resultJSON = PostHttp(url, postDataStr);
                var reslutModel = JsonConvert.DeserializeObject<ImageResult>(resultJSON);
                if (reslutModel != null && reslutModel.state == 0)
                {
                    return JsonConvert.SerializeObject(new ResponsedResult() { Result = true, Value = reslutModel.result.image_information_array });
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

        #region 返回类
        /// <summary>
        /// Reply shape of the recognition call that PredictFood and TestFood read.
        /// </summary>
        public class ResponseModel
        {
            public int state { get; set; }
            public string message { get; set; }
            public Result result { get; set; }
        }
        public class Result
        {
            public List<dish_information> dish_information_array { get; set; }
        }

        /// <summary>
        /// One detected dish: its box in the image and its candidate matches, of which the code
        /// takes the first as the pick.
        /// </summary>
        public class dish_information
        {
            public locationModel location { get; set; }
            public List<match_information> match_information_array { get; set; }
        }

      

        public class locationModel
        {
            public decimal left { get; set; }
            public decimal top { get; set; }
            public decimal width { get; set; }
            public decimal height { get; set; }
        }

        /// <summary>
        /// similarity is multiplied by 100 to make the scores; TestFood fills dish_name from
        /// BaseDish.
        /// </summary>
        public class match_information
        {
            public decimal similarity { get; set; }
            public string dish_id { get; set; }
            public string dish_name { get; set; }
        }
        /// <summary>
        /// Reply of dish_image/query as getdishimages reads it; only the image ids are needed.
        /// </summary>
        public class DishImagesQueryResult
        {
            public int state { get; set; }
            public string message { get; set; }
            public DishImagesQueryResultModel result { get; set; }
        }
        public class DishImagesQueryResultModel
        {
            public List<image_information_arrayModel> image_information_array { get; set; }
        }

        public class image_information_arrayModel
        {
            public string image_id { get; set; }
        }
        /// <summary>
        /// Reply of dish/query_all. listAllClasses only checks whether each dish's image list has
        /// an entry, so image_name is never read.
        /// </summary>
        public class QueryResult
        {
            public int state { get; set; }
            public string message { get; set; }
            public QueryResultModel result { get; set; }
        }

        public class QueryResultModel
        {

            public List<dish_informationModel> dish_information_array { get; set; }

        }
        public class dish_informationModel
        {
            public List<image_informationModel> image_information_array { get; set; }
            public string dish_id { get; set; }
            public string dish_name { get; set; }
        }

        public class image_informationModel
        {
            public string image_name { get; set; }
        }

        /// <summary>
        /// Reply of the same dish_image/query endpoint as DishImageQuery reads it; only each
        /// image's URL is kept.
        /// </summary>
        public class ImageResult
        {
            public int state { get; set; }
            public string message { get; set; }
            public ImageResultModel result { get; set; }
        }
        public class ImageResultModel
        {
            public List<Image_urlModel> image_information_array { get; set; }

        }

        public class Image_urlModel
        {
            public string image_url { get; set; }
        }

        #endregion
    }
}
