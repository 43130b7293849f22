/*
 * Binds each child element of the report-info XML parts to the content controls of the concept
 * with the same local name, so those controls show and edit that element's value. For each element
 * it looks up the concept in the mapping's taxonomy and takes that concept's mappings. Every
 * direct-binding item mapping then has its tagged controls XML-mapped to the node. Unknown names,
 * missing mappings and failed controls are written to the error log, and the loop goes on.
 */
using System;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using PRILATO.Common;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.XbrlMapping;

namespace GarteLix.Addin
{
	/// <summary>
	/// Binds the report-info parts (XbrlInfo) to the content controls of the concepts they name.
	/// </summary>
	internal static class XbrlInfoBinding
	{
		internal static void BindXbrlInfoToCC(Document wordDoc)
		{
			//样本打开 绑定content

			var mapping = DocumentInfo.Get(wordDoc).Mapping;
			// A document given its report info by a job without a mapping (the plain document of
			// the convert job run on open) has no concepts to bind.
			if (mapping == null) return;
			using (var xmlParts = wordDoc.CustomXMLParts.SelectByNamespace(ReportConsts.XbrlInfoNamespace))
			{
				foreach (CustomXMLPart xmlPart in xmlParts)
				{
					// Each child of the XbrlInfo root is one fact, named by its local name, for
					// example a SecuritiesCode element.
					foreach (CustomXMLNode xmlnode in xmlPart.SelectNodes(string.Format(@"//{0}:{1}/*", XbrlInfo.Check_NSLocalName, XbrlInfo.Root_XElement)))
					{
						var nodeName = xmlnode.BaseName;

						var element = mapping.Taxonomy.GetElement(nodeName);
						if (element == null)
						{
							// Three element names absent from the taxonomy are retried under the
							// concept name that holds the same fact; any other unknown name
							// reaches the log at the end.
							if (nodeName == "StockLastTradingDay")
							{
								nodeName = "StockLastTradeDate";
								element = mapping.Taxonomy.GetElement(nodeName);
							}
							else if (nodeName == "ZhengQuanJianCheng")
							{
								nodeName = "DealScurityShortName";
								element = mapping.Taxonomy.GetElement(nodeName);
							}
							else if (nodeName == "IsHighRiskIndustry")
							{
								nodeName = "IfTheIndustryInWhichTheIssuerOfTheStockFuturesContractIsLocatedBelongsToTheHighTechnologyRiskIndustryCategory";
								element = mapping.Taxonomy.GetElement(nodeName);
							}
						}
						if (element != null)
						{
							var ms = mapping.GetMappingsByConcept(element.QName);
							if (ms.Count == 0)//没有找到
							{
								LogHelper.LogErrMsg(string.Format("从XBRL文件中加载【{0}】时出错:未找到对应的控件绑定关系", nodeName));
							}
							else
							{
								foreach (var m in ms)
								{
									// Only Item mappings are bound; mappings of other kinds are
									// passed over without a log entry.
									Item item = m as Item;
									if (item != null)
									{
										if (item.IsDirectBinding)
										{
											// A control's tag is the mapping item's id, so every
											// control of that item is bound to the same node.
											using (var ccs = wordDoc.SelectContentControlsByTag(item.Id))
											{
												if (ccs.Count > 0)
												{
													int successCount = 0, errCount = 0;
													foreach (NetOffice.WordApi.ContentControl cc in ccs)
													{
														try
														{
															// Both locks are lifted for the mapping change and
															// then set back to the values read here.
															var oldlockControl = cc.LockContentControl;
															var oldLockContent = cc.LockContents;
															cc.LockContents = false;
															cc.LockContentControl = false;
															cc.XMLMapping.SetMappingByNode(xmlnode);
															cc.LockContents = oldLockContent;
															cc.LockContentControl = oldlockControl;
															successCount++;
														}
														catch (Exception ex)
														{
															LogHelper.LogErrMsg(ex);
															errCount++;
														}

													}
													LogHelper.LogErrMsg(string.Format("从XBRL文件中加载【{0}】:成功{1}项，出错{2}项", successCount, errCount, nodeName));
												}
												else
												{
													LogHelper.LogErrMsg(string.Format("从XBRL文件中加载【{0}】时出错:未找到对应的插件编辑区域", nodeName));
												}
											}
										}
										else
										{
											LogHelper.LogErrMsg(string.Format("从XBRL文件中加载【{0}】时出错:非直接绑定", nodeName));
										}
									}
								}
							}
						}
						else
						{
							LogHelper.LogErrMsg("不能识别的XBRL元素:" + nodeName);
						}

					}

				}

			}
		}
	}
}
