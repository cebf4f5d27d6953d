-- Tables of the database log appender (AllevikLog4NetAppender) for MySQL / MariaDB.
-- Columns are the property names of the storage models (Allevik.Framework.Log.ElasticSearch.Models).
CREATE TABLE IF NOT EXISTS log_info (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  TRANSACTION_ID varchar(64),
  LEVEL varchar(16),
  LOGGER varchar(64),
  CONTENT longtext,
  USER_ID varchar(64),
  TTID varchar(64),
  APP_NAMESPACE varchar(256),
  SERVER_NAME varchar(128),
  EVENT_ID varchar(64),
  CREATED_DATE datetime(6),
  KEY IX_LOG_INFO_TRANSACTION_ID (TRANSACTION_ID),
  KEY IX_LOG_INFO_CREATED_DATE (CREATED_DATE)
);

CREATE TABLE IF NOT EXISTS log_request (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  TRANSACTION_ID varchar(64),
  URL varchar(2048),
  REQUEST longtext,
  RESPONSE longtext,
  USER_ID varchar(64),
  TTID varchar(64),
  APP_NAMESPACE varchar(256),
  EVENT_ID varchar(64),
  CREATED_DATE datetime(6),
  KEY IX_LOG_REQUEST_TRANSACTION_ID (TRANSACTION_ID),
  KEY IX_LOG_REQUEST_CREATED_DATE (CREATED_DATE)
);

CREATE TABLE IF NOT EXISTS log_business (
  ID bigint NOT NULL AUTO_INCREMENT PRIMARY KEY,
  TRANSACTION_ID varchar(64),
  CONTENT longtext,
  GROUP_TITLE varchar(256),
  USER_ID varchar(64),
  TTID varchar(64),
  CREATED_DATE datetime(6),
  APP_NAMESPACE varchar(256),
  KEY IX_LOG_BUSINESS_TRANSACTION_ID (TRANSACTION_ID),
  KEY IX_LOG_BUSINESS_CREATED_DATE (CREATED_DATE)
);
